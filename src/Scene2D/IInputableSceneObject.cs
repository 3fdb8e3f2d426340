using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

/// <summary>
/// An object a scene root passes input to, with the mouse location in world space.
/// </summary>
public interface IInputableSceneObject
{
    void Input(Vector2 worldMouseLoc, SceneViewport viewport, SceneRoot root);
}
