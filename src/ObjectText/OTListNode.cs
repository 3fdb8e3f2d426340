namespace Ixmeno.ObjectText;

/// <summary>
/// A node whose children are in a list, named by their index.
/// </summary>
public class OTListNode : OTParentNode, IOTListedNode
{
    internal OTListNode()
    {
    }

    public IOTNode this[int index] => ChildAt(index);

    /// <summary>
    /// Puts a list in the place of <paramref name="node"/> and returns it, with exactly <paramref name="count"/>
    /// items: a node that already is a list keeps its first items, and missing items are added as void nodes.
    /// </summary>
    public static OTListNode Replace(IOTNode node, int count = 0)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        OTListNode list = node as OTListNode ?? Swap(node, new OTListNode());
        while (list.Count > count)
        {
            list.RemoveChild(list.ChildAt(list.Count - 1));
        }
        while (list.Count < count)
        {
            list.AddChild(new OTVoidNode(), string.Empty);
        }
        return list;
    }
}
