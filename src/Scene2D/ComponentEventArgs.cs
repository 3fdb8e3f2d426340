namespace Ixmeno.Scene2D;

/// <summary>
/// Event data naming the component added to or removed from a node.
/// </summary>
public class ComponentEventArgs : EventArgs
{
    public SceneComponent Component { get; }

    public ComponentEventArgs(SceneComponent component)
    {
        Component = component;
    }
}
