namespace Ixmeno.Scene2D;

/// <summary>
/// Event data naming the other node of a parent, child or attachment change.
/// </summary>
public class NodeEventArgs : EventArgs
{
    public SceneNode Node { get; }

    public NodeEventArgs(SceneNode node)
    {
        Node = node;
    }
}
