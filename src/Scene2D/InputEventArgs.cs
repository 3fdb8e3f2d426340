using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

/// <summary>
/// Event data for a scene component's input step, with the mouse location in world space.
/// </summary>
public class InputEventArgs : EventArgs
{
    public Vector2 WorldMouseLoc { get; }
    public SceneViewport Viewport { get; }
    public SceneRoot Root { get; }

    public InputEventArgs(Vector2 worldMouseLoc, SceneViewport viewport, SceneRoot root)
    {
        WorldMouseLoc = worldMouseLoc;
        Viewport = viewport;
        Root = root;
    }
}
