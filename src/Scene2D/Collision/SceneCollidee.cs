/*
 * Registers the node's world-space shape in the root's collidable set so that colliders can find
 * it. The shape is recomputed when the component is activated, when the node's world transform
 * changes and when Shape is set. Each change removes the old entry at once. The matching add is
 * deferred to a one-time callback that runs before the next scene update. The _needsReAdd flag
 * means many changes before that update queue only one callback, and a layer change goes through
 * the same remove and re-add path.
 */
namespace Ixmeno.Scene2D.Collision;

using System.Collections.Generic;
using Ixmeno.Geometry;

public class SceneCollidee : SceneComponent
{
    private IShape p_shape = new RotRect(-1, -1, 2, 2);
    private bool _needsReAdd = false;
    private int p_collisionLayer = 0;
    private IBounded2DShape? _transformedShape;

    public SceneCollidee()
    {
        // Update has nothing to do, so the collidee is kept out of per-update work.
        UpdatingEnabled = false;
    }

    public IShape Shape
    {
        get => p_shape;
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Setting an equal shape does nothing, which avoids a needless remove and re-add.
            if(!value.Equals(p_shape))
            {
                p_shape = value;

                if(Node != null)
                {
                    OnTransformOrShapeChanged(null, null);
                }
            }
        }
    }

    public int CollisionLayer
    {
        get => p_collisionLayer;
        set
        {
            // The allowed range is 0 to 31 inclusive, and anything outside it throws before any
            // state changes.
            if (value < 0 || value > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "The specified collision layer must be between 0 and 31, inclusive.");
            }

            if(value != this.p_collisionLayer)
            {
                p_collisionLayer = value;

                // The collidable is removed and re-added so the collidable set sees the new layer.
                RemoveFromCollidables();
                SetNeedsReAddCollidable();
            }
        }
    }

    /// <summary>
    /// Update is overridden only so that the re-add can be queued as a one-time pre-update
    /// callback; the collidee itself takes no update step.
    /// </summary>
    protected override void Update(SceneRoot root)
    {
    }

    protected override void OnComponentActivated()
    {
        Node.WorldTransformChanged += OnTransformOrShapeChanged;
        OnTransformOrShapeChanged(null, null);
    }

    protected override void OnComponentDeactivated()
    {
        Node.WorldTransformChanged -= OnTransformOrShapeChanged;
        RemoveFromCollidables();
    }

    private void OnTransformOrShapeChanged(object? sender, EventArgs? e)
    {
        // The removal must use the previous _transformedShape, because that is the shape the entry
        // was added with, so it happens before the field is replaced.
        RemoveFromCollidables();
        _transformedShape = (IBounded2DShape)Node.TransformShapeToWorld(Shape);
        SetNeedsReAddCollidable();
    }

    protected void SetNeedsReAddCollidable()
    {
        // With no root there is no collidable set and nothing is queued. Once a re-add is pending,
        // later changes reuse the queued callback.
        if (RootNode != null && !_needsReAdd)
        {
            _needsReAdd = true;
            AddOneTimePreSceneUpdateCallback(ReAddCollidableCallback);
        }
    }

    private void ReAddCollidableCallback(SceneRoot root)
    {
        ReAddCollidable();
    }

    private void ReAddCollidable()
    {
        if(_needsReAdd)
        {
            // A component that was deactivated after the callback was queued is not re-added. The
            // flag is still cleared so that a later change can queue again.
            if (IsActive)
            {
                AddToCollidables();
            }

            _needsReAdd = false;
        }
    }

    private void AddToCollidables()
    {
        // The field stays null until the world shape is first computed, and until then there is
        // nothing to add or remove.
        if (_transformedShape != null)
        {
            RootNode.Collidables.Add(this, _transformedShape, CollisionLayer);
        }
    }

    private void RemoveFromCollidables()
    {
        if (_transformedShape != null)
        {
            RootNode?.Collidables.Remove(this, _transformedShape);
        }
    }

    /// <summary>
    /// Copies Shape and CollisionLayer only. The clone computes its own world shape when it is
    /// activated.
    /// </summary>
    protected override SceneComponent GetClone(IDictionary<object, object> clones)
    {
        var ret = new SceneCollidee();
        ret.Shape = Shape;
        ret.CollisionLayer = CollisionLayer;
        return ret;
    }
}
