namespace Ixmeno.ObjectText;

/// <summary>
/// A node without a value: null, or not written yet.
/// </summary>
public class OTVoidNode : OTNode, IOTListedNode
{
    internal OTVoidNode()
    {
    }

    /// <summary>
    /// Puts a void node in the place of <paramref name="node"/> and returns it, or returns the node if it already is one.
    /// </summary>
    public static OTVoidNode Replace(IOTNode node)
    {
        return node as OTVoidNode ?? Swap(node, new OTVoidNode());
    }
}
