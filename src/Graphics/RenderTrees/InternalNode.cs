using Ixmeno.Geometry;

namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// Raised by the nodes of this folder when something that cached batches depend on changes, so
	/// their parents can pass it up to the static subtree that holds them.
	/// </summary>
	internal interface IBatchingSource
	{
		event Action BatchingInvalidated;
	}

	/// <summary>
	/// A render tree node with an ordered list of children, drawn with its transform, clipper and
	/// colour scale applied on top of its parent's. The clipper is in the same space as the
	/// children, that is after this node's transform.
	/// </summary>
	public class InternalNode : IRenderTreeInternalNode, IBatchingSource
	{
		private readonly List<IRenderTreeNode> _children = new List<IRenderTreeNode>();

		/// <summary>
		/// A name for debugging.
		/// </summary>
		public string Name { get; set; }

		public bool IsEnabled
		{
			get => p_isEnabled;
			set => SetAndInvalidate(ref p_isEnabled, value);
		}
		private bool p_isEnabled = true;

		/// <summary>
		/// The transform from the children's space to the parent's space.
		/// </summary>
		public Matrix Transform
		{
			get => p_transform;
			set => SetAndInvalidate(ref p_transform, value);
		}
		private Matrix p_transform = Matrix.Identity;

		/// <summary>
		/// The rectangle, in the children's space, outside of which nothing is drawn; null for none.
		/// </summary>
		public Rect? Clipper
		{
			get => p_clipper;
			set => SetAndInvalidate(ref p_clipper, value);
		}
		private Rect? p_clipper;

		/// <summary>
		/// Multiplies the vertex colours of everything below this node.
		/// </summary>
		public Color ColorScale
		{
			get => p_colorScale;
			set => SetAndInvalidate(ref p_colorScale, value);
		}
		private Color p_colorScale = Color.White;

		public RenderPerformanceMode PerformanceMode
		{
			get => p_performanceMode;
			set => SetAndInvalidate(ref p_performanceMode, value);
		}
		private RenderPerformanceMode p_performanceMode;

		public event Action BatchingInvalidated;

		public void Add(IRenderTreeNode node) => Insert(_children.Count, node);

		public void Insert(int index, IRenderTreeNode node)
		{
			if(node == null)
				throw new ArgumentNullException(nameof(node));

			_children.Insert(index, node);
			if(node is IBatchingSource source)
				source.BatchingInvalidated += OnChildBatchingInvalidated;
			RaiseBatchingInvalidated();
		}

		public bool Remove(IRenderTreeNode node)
		{
			int index = _children.IndexOf(node);
			if(index < 0)
				return false;

			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			IRenderTreeNode node = _children[index];
			_children.RemoveAt(index);
			if(node is IBatchingSource source)
				source.BatchingInvalidated -= OnChildBatchingInvalidated;
			RaiseBatchingInvalidated();
		}

		public void Clear()
		{
			foreach(IRenderTreeNode node in _children)
				if(node is IBatchingSource source)
					source.BatchingInvalidated -= OnChildBatchingInvalidated;
			_children.Clear();
			RaiseBatchingInvalidated();
		}

		/// <summary>
		/// Gets the live list of children; changing it directly raises no invalidation.
		/// </summary>
		public List<IRenderTreeNode> GetChildren() => _children;

		public void GetRenderSettings(out RenderTreeRoot.InternalRenderSettings renderSettings)
		{
			renderSettings = new RenderTreeRoot.InternalRenderSettings
			{
				Clipper = p_clipper,
				Transform = p_transform,
				ColorScale = p_colorScale
			};
		}

		private void SetAndInvalidate<T>(ref T field, T value)
		{
			if(!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				RaiseBatchingInvalidated();
			}
		}

		private void OnChildBatchingInvalidated() => RaiseBatchingInvalidated();

		private void RaiseBatchingInvalidated() => BatchingInvalidated?.Invoke();
	}
}
