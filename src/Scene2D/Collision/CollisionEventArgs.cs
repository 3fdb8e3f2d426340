/*
 * Carries the collider and the collidee of one contact to handlers of SceneCollider's collision
 * events.
 */
namespace Ixmeno.Scene2D.Collision;

public class CollisionEventArgs : EventArgs
{
    public SceneCollider Collider { get; }
    public SceneCollidee Collidee { get; }

    public CollisionEventArgs(SceneCollider collider, SceneCollidee collidee)
    {
        Collider = collider;
        Collidee = collidee;
    }
}
