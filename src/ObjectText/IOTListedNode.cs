namespace Ixmeno.ObjectText;

/// <summary>
/// A node that can be an item of a list node. Every node kind is one.
/// </summary>
public interface IOTListedNode : IOTNode
{
}
