using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

/// <summary>
/// Event data for a scene component's draw step: where it is drawn and the world rect in view.
/// </summary>
public class DrawEventArgs : EventArgs
{
    public SceneViewport Viewport { get; }
    public SceneCamera Camera { get; }
    public SceneRoot Root { get; }
    public RotRect ViewRect { get; }

    public DrawEventArgs(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
    {
        Viewport = viewport;
        Camera = camera;
        Root = root;
        ViewRect = viewRect;
    }
}
