using Ixmeno.Geometry;

namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// Cached drawing of one or more leaf nodes of a static subtree.
	/// </summary>
	public interface IRenderBatch : IDisposable
	{
		/// <summary>
		/// Draws the batch, applying its own render settings.
		/// </summary>
		void Draw(GraphicsManager gfx);

		/// <summary>
		/// Takes the leaf into the batch if it can be drawn with it; returns whether it did.
		/// </summary>
		bool TryAddToBatch(IRenderTreeLeafNode leafNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds);

		/// <summary>
		/// Tells whether something covering rect may be drawn after this batch although it comes
		/// before it, that is, whether nothing in the batch overlaps rect.
		/// </summary>
		bool CanRenderAfter(Rect rect);
	}
}
