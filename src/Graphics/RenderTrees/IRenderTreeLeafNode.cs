using Ixmeno.Geometry;

namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// A render tree node that draws something.
	/// </summary>
	public interface IRenderTreeLeafNode : IRenderTreeNode
	{
		/// <summary>
		/// Draws the node with the tree's settings already applied to gfx; vertex colours are
		/// multiplied by colorScale.
		/// </summary>
		void DrawDynamic(GraphicsManager gfx, Color colorScale);

		/// <summary>
		/// Gets the pixel area the node draws in under the given settings, or null if unknown.
		/// </summary>
		Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings);

		/// <summary>
		/// Creates a cached batch that draws the node under the given settings and may take in
		/// later nodes.
		/// </summary>
		IRenderBatch CreateRenderBatch(GraphicsManager gfx, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? bounds);
	}
}
