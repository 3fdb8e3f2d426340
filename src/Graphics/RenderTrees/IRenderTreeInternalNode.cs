namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// A render tree node with children, which are drawn in order with its render settings applied
	/// on top of its parent's.
	/// </summary>
	public interface IRenderTreeInternalNode : IRenderTreeNode
	{
		/// <summary>
		/// A static node's subtree is drawn from cached batches until it raises
		/// <see cref="BatchingInvalidated"/>.
		/// </summary>
		RenderPerformanceMode PerformanceMode { get; }

		List<IRenderTreeNode> GetChildren();

		/// <summary>
		/// Gets this node's own transform, clipper and colour scale, relative to its parent.
		/// </summary>
		void GetRenderSettings(out RenderTreeRoot.InternalRenderSettings renderSettings);

		/// <summary>
		/// Raised when anything that cached batches of this subtree depend on has changed.
		/// </summary>
		event Action BatchingInvalidated;
	}
}
