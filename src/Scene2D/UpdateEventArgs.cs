namespace Ixmeno.Scene2D;

/// <summary>
/// Event data for a scene component's update step.
/// </summary>
public class UpdateEventArgs : EventArgs
{
    public SceneRoot Root { get; }

    public UpdateEventArgs(SceneRoot root)
    {
        Root = root;
    }
}
