using Ixmeno.Geometry;

namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// A leaf that draws by calling back into user code, with the colour scale of the tree.
	/// </summary>
	public class DelegatedRenderNode : IRenderTreeLeafNode, IBatchingSource
	{
		private event Action _batchingInvalidated;

		public DelegatedRenderNode(Action<GraphicsManager, Color>? callback)
		{
			p_callback = callback;
		}

		/// <summary>
		/// Draws the node; null draws nothing.
		/// </summary>
		public Action<GraphicsManager, Color>? Callback
		{
			get => p_callback;
			set { if(p_callback != value) { p_callback = value; _batchingInvalidated?.Invoke(); } }
		}
		private Action<GraphicsManager, Color>? p_callback;

		/// <summary>
		/// The area the callback draws in, in the node's space; used to order batches.
		/// </summary>
		public Rect Bounds
		{
			get => p_bounds;
			set { if(!p_bounds.Equals(value)) { p_bounds = value; _batchingInvalidated?.Invoke(); } }
		}
		private Rect p_bounds;

		public bool IsEnabled
		{
			get => p_isEnabled;
			set { if(p_isEnabled != value) { p_isEnabled = value; _batchingInvalidated?.Invoke(); } }
		}
		private bool p_isEnabled = true;

		event Action IBatchingSource.BatchingInvalidated
		{
			add => _batchingInvalidated += value;
			remove => _batchingInvalidated -= value;
		}

		public void DrawDynamic(GraphicsManager gfx, Color colorScale) => p_callback?.Invoke(gfx, colorScale);

		public Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings)
		{
			Span<Vector2> corners = stackalloc Vector2[]
			{
				new Vector2(p_bounds.Left, p_bounds.Top),
				new Vector2(p_bounds.Right, p_bounds.Top),
				new Vector2(p_bounds.Left, p_bounds.Bottom),
				new Vector2(p_bounds.Right, p_bounds.Bottom)
			};
			return RenderTreeRoot.ClipBounds(RenderTreeRoot.GetBoundingRect(renderSettings.Transform, corners), renderSettings.Clipper);
		}

		public IRenderBatch CreateRenderBatch(GraphicsManager gfx, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? bounds)
		{
			return new DelegatedBatch(this, renderSettings, bounds);
		}

		/// <summary>
		/// Calls the node back every time it is drawn, so it stays live inside a static subtree.
		/// </summary>
		private sealed class DelegatedBatch : IRenderBatch
		{
			public DelegatedBatch(DelegatedRenderNode node, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? bounds)
			{
				_node = node;
				_renderSettings = renderSettings;
				_bounds = bounds;
			}

			public void Dispose()
			{
			}

			public void Draw(GraphicsManager gfx)
			{
				_renderSettings.ApplyTo(gfx);
				_node.DrawDynamic(gfx, _renderSettings.ColorScale);
			}

			public bool TryAddToBatch(IRenderTreeLeafNode leafNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds) => false;

			public bool CanRenderAfter(Rect rect) => _bounds is Rect b && !b.IntersectsWith(rect);

			private readonly DelegatedRenderNode _node;
			private readonly RenderTreeRoot.InternalRenderSettings _renderSettings;
			private readonly Rect? _bounds;
		}
	}
}
