namespace Ixmeno.Scene2D;

/// <summary>
/// An object a scene root updates once per root update.
/// </summary>
public interface IUpdateableSceneObject
{
    void Update(SceneRoot root);
}
