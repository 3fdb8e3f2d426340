namespace Ixmeno.Scene2D;

/// <summary>
/// Event data naming the scene root a node joined or is leaving.
/// </summary>
public class RootEventArgs : EventArgs
{
    public SceneRoot Root { get; }

    public RootEventArgs(SceneRoot root)
    {
        Root = root;
    }
}
