/*
 * Holds one quad and its material settings as a render tree leaf, drawn either directly each frame
 * by DrawDynamic or copied into QuadBatch objects for static subtrees. Each setter that really
 * changes a value, and QuadRefModified after in-place edits through GetQuadRef, raises
 * BatchingInvalidated so subscribers rebuild their batches. A QuadBatch takes further nodes only
 * when their render settings and material properties match its own, and it keeps each node's
 * bounds so CanRenderAfter can refuse to move past quads that overlap or have no bounds.
 */
using Ixmeno.Geometry;

namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// A leaf that draws one quad with its own material. In a static subtree, consecutive quads
	/// with the same material and settings share one batch.
	/// </summary>
	public class QuadNode : IRenderTreeLeafNode, IMaterial, IBatchingSource
	{
		private Quad _quad = new Quad(Rect.Zero);
		/// <summary>
		/// Raised only by QuadRefModified; outside code subscribes through the explicit
		/// IBatchingSource event.
		/// </summary>
		private event Action _batchingInvalidated;

		/// <summary>
		/// A name for debugging.
		/// </summary>
		public string Name { get; set; }

		public bool IsEnabled
		{
			get => p_isEnabled;
			// Comparing before assigning keeps a repeated assignment of the same value from
			// invalidating cached batches.
			set { if(p_isEnabled != value) { p_isEnabled = value; QuadRefModified(); } }
		}
		private bool p_isEnabled = true;

		public Shader? Shader
		{
			get => p_shader;
			// Compared by reference, so a distinct but equivalent Shader instance still counts as
			// a change.
			set { if(!ReferenceEquals(p_shader, value)) { p_shader = value; QuadRefModified(); } }
		}
		private Shader? p_shader;

		public ShaderConstantCollection? ShaderConstants
		{
			get => p_shaderConstants;
			set { if(!ReferenceEquals(p_shaderConstants, value)) { p_shaderConstants = value; QuadRefModified(); } }
		}
		private ShaderConstantCollection? p_shaderConstants;

		public Texture? Texture
		{
			get => p_texture;
			set { if(!ReferenceEquals(p_texture, value)) { p_texture = value; QuadRefModified(); } }
		}
		private Texture? p_texture;

		public Color Color
		{
			get => p_color;
			set { if(!p_color.Equals(value)) { p_color = value; QuadRefModified(); } }
		}
		private Color p_color = Color.White;

		public TargetBlendMode TargetBlendMode
		{
			get => p_targetBlendMode;
			set { if(p_targetBlendMode != value) { p_targetBlendMode = value; QuadRefModified(); } }
		}
		private TargetBlendMode p_targetBlendMode = TargetBlendMode.AlphaBlend;

		event Action IBatchingSource.BatchingInvalidated
		{
			add => _batchingInvalidated += value;
			remove => _batchingInvalidated -= value;
		}

		/// <summary>
		/// Gets the quad for editing in place; call <see cref="QuadRefModified"/> afterwards.
		/// </summary>
		public ref Quad GetQuadRef() => ref _quad;

		/// <summary>
		/// Reports a change made through <see cref="GetQuadRef"/>, so cached batches are rebuilt.
		/// </summary>
		public void QuadRefModified() => _batchingInvalidated?.Invoke();

		public void DrawDynamic(GraphicsManager gfx, Color colorScale)
		{
			gfx.SetToMaterial(this);
			// The vertex colours are multiplied by the colour scale the caller passes before the
			// quad is drawn.
			Quad quad = ScaleColors(_quad, colorScale);
			gfx.Draw(in quad);
		}

		public Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings)
		{
			// Z is dropped; the four corners are transformed into one axis-aligned rectangle,
			// which ClipBounds turns into Rect.Zero if the clipper removes it entirely.
			Span<Vector2> corners = stackalloc Vector2[]
			{
				new Vector2(_quad.V1.Location.X, _quad.V1.Location.Y),
				new Vector2(_quad.V2.Location.X, _quad.V2.Location.Y),
				new Vector2(_quad.V3.Location.X, _quad.V3.Location.Y),
				new Vector2(_quad.V4.Location.X, _quad.V4.Location.Y)
			};
			return RenderTreeRoot.ClipBounds(RenderTreeRoot.GetBoundingRect(renderSettings.Transform, corners), renderSettings.Clipper);
		}

		public IRenderBatch CreateRenderBatch(GraphicsManager gfx, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? bounds)
		{
			return new QuadBatch(gfx, this, renderSettings, bounds);
		}

		private static Quad ScaleColors(Quad quad, Color colorScale)
		{
			// White is skipped because multiplying by it leaves the colours as they are.
			if(!colorScale.Equals(Color.White))
			{
				quad.V1.Color *= colorScale;
				quad.V2.Color *= colorScale;
				quad.V3.Color *= colorScale;
				quad.V4.Color *= colorScale;
			}
			return quad;
		}

		/// <summary>
		/// Quads of one material and one set of render settings, copied when added.
		/// </summary>
		private sealed class QuadBatch : IRenderBatch
		{
			public QuadBatch(GraphicsManager gfx, QuadNode node, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? bounds)
			{
				// The batch's material comes from the first node, and TryAddToBatch measures every
				// later node against it.
				_material = new Material(node);
				_renderSettings = renderSettings;
				_quads = new GraphicsList<Quad>(gfx, PerformanceMode.Static);
				Add(node, bounds);
			}

			public void Dispose() => _quads.Dispose();

			public void Draw(GraphicsManager gfx)
			{
				_renderSettings.ApplyTo(gfx);
				gfx.SetToMaterial(_material);
				gfx.Draw(_quads);
			}

			public bool TryAddToBatch(IRenderTreeLeafNode leafNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
			{
				// Shader constants are compared with the collection of the last added node rather
				// than with the material, and all reference checks need the same instances, not
				// equal ones.
				if(leafNode is not QuadNode node || !renderSettings.Equals(_renderSettings) ||
					!ReferenceEquals(node.Shader, _material.Shader) || !ReferenceEquals(node.ShaderConstants, _shaderConstantsSource) ||
					!ReferenceEquals(node.Texture, _material.Texture) || !node.Color.Equals(_material.Color) ||
					node.TargetBlendMode != _material.TargetBlendMode)
					return false;

				Add(node, preComputedBounds);
				return true;
			}

			public bool CanRenderAfter(Rect rect)
			{
				// A null bound means the extent is unknown, so it is treated as overlapping every
				// rect and the batch can't be drawn after it.
				foreach(Rect? bounds in _bounds)
					if(bounds is not Rect b || b.IntersectsWith(rect))
						return false;
				return true;
			}

			private void Add(QuadNode node, Rect? bounds)
			{
				_shaderConstantsSource = node.ShaderConstants;
				// The colour scale is baked into the stored vertices here, so Draw only applies
				// the transform and clipper, not the scale again.
				_quads.Add(ScaleColors(node._quad, _renderSettings.ColorScale));
				// _bounds grows in step with _quads, one entry for each added quad.
				_bounds.Add(bounds);
			}

			private readonly Material _material;
			private readonly RenderTreeRoot.InternalRenderSettings _renderSettings;
			private readonly GraphicsList<Quad> _quads;
			private readonly List<Rect?> _bounds = new List<Rect?>();
			private ShaderConstantCollection? _shaderConstantsSource;
		}
	}
}
