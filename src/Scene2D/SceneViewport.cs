using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

/// <summary>
/// Shows a scene root through a camera in a region of the render surface, and passes the mouse to
/// the scene in world space.
/// </summary>
public class SceneViewport
{
    public SceneViewport(SceneRoot root, SceneCamera camera)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(camera);

        Root = root;
        Camera = camera;
    }

    public SceneRoot Root { get; set; }

    public SceneCamera Camera { get; set; }

    /// <summary>
    /// The pixels of the current render surface the scene is drawn into; null for all of it.
    /// </summary>
    public IntRect? Region { get; set; }

    public void Draw()
    {
        using (App.Graphics.PushViewport(Region))
        using (App.Graphics.PushTransform(Camera.ViewMatrix))
            Root.Draw(this, Camera);
    }

    public void Input()
    {
        var mouse = new Vector2(App.Mouse.Location.X.Value, App.Mouse.Location.Y.Value);
        Root.Input(PixelToWorld(mouse), this);
    }

    /// <summary>
    /// The inverse of what Draw does: the pixel's place in the region gives its device point,
    /// which the camera's inverse view matrix takes to world space.
    /// </summary>
    private Vector2 PixelToWorld(Vector2 pixel)
    {
        IntRect region = Region ?? new IntRect(IntVector2.Zero, App.Graphics.CurrentRenderSize);
        var device = new Vector2(
            (2 * (pixel.X - region.X) / region.Width) - 1,
            1 - (2 * (pixel.Y - region.Y) / region.Height));
        return Camera.ViewMatrix.Invert().TransformPoint(device);
    }
}
