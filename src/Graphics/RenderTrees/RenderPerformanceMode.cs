namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// How a render tree subtree is drawn.
	/// </summary>
	public enum RenderPerformanceMode
	{
		/// <summary>Walked and drawn node by node every frame.</summary>
		Dynamic,
		/// <summary>Drawn from batches that are rebuilt only when the subtree changes.</summary>
		Static,
	}
}
