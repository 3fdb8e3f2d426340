using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

/// <summary>
/// An object a scene root draws: in ascending RenderBucket order, with RenderLayer as its layer in
/// the root's bounded renderables.
/// </summary>
public interface IRenderableSceneObject
{
    int RenderBucket { get; }

    int RenderLayer { get; }

    void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect);
}
