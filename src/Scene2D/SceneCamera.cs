using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

/// <summary>
/// A node that looks at the scene: its world location is the centre of the view, its world
/// rotation turns the view, and ViewSize, times its world scale, is the world area shown.
/// </summary>
public class SceneCamera : SceneNode
{
    public SceneCamera(Vector2 viewSize, string name = "camera")
        : base(name)
    {
        ViewSize = viewSize;
    }

    /// <summary>
    /// The size of the view in this node's own units.
    /// </summary>
    public Vector2 ViewSize { get; set; }

    /// <summary>
    /// The world area in view.
    /// </summary>
    public RotRect ViewRect => TransformShapeToWorld(new RotRect(-ViewSize / 2, ViewSize, Direction.Zero));

    /// <summary>
    /// Maps world space to device space, where the view spans -1 to 1 on both axes; world Y, which
    /// grows downward, becomes device Y, which grows upward.
    /// </summary>
    public Matrix ViewMatrix => Matrix.Scaling(2 / ViewSize.X, -2 / ViewSize.Y, 1) * InverseWorldTransform;

    protected override SceneNode GetNewCloneableInstance() => new SceneCamera(ViewSize);
}
