namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// A node of a render tree. A disabled node and everything below it is not drawn.
	/// </summary>
	public interface IRenderTreeNode
	{
		bool IsEnabled { get; set; }
	}
}
