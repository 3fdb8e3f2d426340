namespace Ixmeno.ObjectText;

/// <summary>
/// Finds a node again after it, or one of its parents, was replaced by another node in the same place.
/// </summary>
public class OTSymLink
{
    private readonly OTNode? _root;
    private readonly OTSymLink? _parent;
    private readonly string _name = string.Empty;
    private readonly int _index;

    public OTSymLink(IOTNode node)
    {
        ArgumentNullException.ThrowIfNull(node);
        var otNode = (OTNode)node;
        if (otNode.Parent is null)
        {
            _root = otNode;
        }
        else
        {
            _parent = new OTSymLink(otNode.Parent);
            _name = otNode.Name;
            _index = otNode.Index;
        }
    }

    /// <summary>
    /// The node now in the place the link points to.
    /// </summary>
    public IOTNode GetNode()
    {
        if (_root is not null)
        {
            return _root;
        }
        return _parent!.GetNode() switch
        {
            OTGroupNode group => group[_name],
            OTListNode list when _index < list.Count => list[_index],
            _ => throw new InvalidOperationException($"The node \"{_name}\" that the link points to no longer exists."),
        };
    }
}
