using Ixmeno.Timing;

namespace Ixmeno.Scene2D;

/// <summary>
/// An object a scene root updates once per fixed step of its fixed updater.
/// </summary>
public interface IFixedUpdateableSceneObject
{
    void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root);
}
