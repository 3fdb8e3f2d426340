/*
 * Each update queries the root's collidables for entries that intersect this component's
 * world-space shape under CollisionMask. It then raises CollisionEntered for collidees that are
 * new, CollisionContinued for those already in contact and CollisionLeft for those no longer
 * found. _prevCollisions holds the contact set from the last update. _marked is scratch space that
 * is emptied at the end of every update. Handlers live in _events under the static keys rather
 * than in delegate fields. The world shape is recomputed on activation and whenever the node's
 * world transform changes.
 */
namespace Ixmeno.Scene2D.Collision;

using System.Diagnostics.CodeAnalysis;
using Extensions = global::Extensions;
using Ixmeno.Geometry;
using Ixmeno.Performance;

public class SceneCollider : SceneComponent
{
    #region Fields and Events

    // Event Fields
    private static readonly SparseEventKey E_COLLISION_ENTERED = new();
    private static readonly SparseEventKey E_COLLISION_CONTINUED = new();
    private static readonly SparseEventKey E_COLLISION_LEFT = new();

    public event EventHandler<CollisionEventArgs> CollisionEntered
    {
        // Handlers are combined with delegate + when added and taken out with - when removed.
        add => _events.Add(E_COLLISION_ENTERED, value, (cur, h) => cur + h);
        remove => _events.Remove<EventHandler<CollisionEventArgs>>(E_COLLISION_ENTERED, value, (cur, h) => cur - h);
    }
    public event EventHandler<CollisionEventArgs> CollisionContinued
    {
        add => _events.Add(E_COLLISION_CONTINUED, value, (cur, h) => cur + h);
        remove => _events.Remove<EventHandler<CollisionEventArgs>>(E_COLLISION_CONTINUED, value, (cur, h) => cur - h);
    }
    public event EventHandler<CollisionEventArgs> CollisionLeft
    {
        add => _events.Add(E_COLLISION_LEFT, value, (cur, h) => cur + h);
        remove => _events.Remove<EventHandler<CollisionEventArgs>>(E_COLLISION_LEFT, value, (cur, h) => cur - h);
    }

    // Collision Fields
    private readonly HashSet<SceneCollidee> _prevCollisions = new();
    private IShape p_shape = new RotRect(-1, -1, 2, 2);
    private IBounded2DShape? _transformedShape;
    private readonly HashSet<SceneCollidee> _marked = new();

    #endregion

    #region Public Properties

    public IShape Shape
    {
        get => p_shape;
        // Tells nullable analysis that p_shape is non-null after the setter, which the null check
        // guarantees.
        [MemberNotNull(nameof(p_shape))]
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (!value.Equals(p_shape))
            {
                p_shape = value;

                // Detached, there is no node to transform with; activation computes the world
                // shape later.
                if (Node != null)
                {
                    OnTransformOrShapeChanged(null, null);
                }
            }
        }
    }

    public uint CollisionMask { get; set; }

    /// <summary>
    /// Redeclared with new so callers can set it on a collider. Reads and writes go straight to the
    /// base property.
    /// </summary>
    public new int UpdateBucket
    {
        get => base.UpdateBucket;
        set => base.UpdateBucket = value;
    }

    #endregion

    public SceneCollider()
    {
        // The mask starts with all 32 bits set.
        CollisionMask = uint.MaxValue;
    }

    #region Update Method

    protected override void Update(SceneRoot root)
    {
        // Mark all previous collisions
        foreach (var pc in _prevCollisions)
        {
            // Every previous contact starts out marked, and each collidee found this update
            // unmarks itself, so whatever stays marked has left. For example, previous contacts
            // {A, B} and found {B, C} raise Continued for B, Entered for C and Left for A, and
            // leave {B, C} as the previous set.
            _marked.Add(pc);
        }

        var results = RootNode.Collidables.FindIntersectsWith(_transformedShape, CollisionMask);
        var collidees = Extensions.GetObjects(results);

        foreach (var b in collidees)
        {
            // Collidees on this collider's own node are skipped, so a node never collides with
            // itself.
            if (!ReferenceEquals(b.Node, Node))
            {
                _marked.Remove(b);

                if (_prevCollisions.Contains(b))
                {
                    _events.Get<EventHandler<CollisionEventArgs>>(E_COLLISION_CONTINUED)?.Invoke(this, new CollisionEventArgs(this, b));
                }
                else
                {
                    _events.Get<EventHandler<CollisionEventArgs>>(E_COLLISION_ENTERED)?.Invoke(this, new CollisionEventArgs(this, b));
                    _prevCollisions.Add(b);
                }
            }
        }

        foreach (var mark in _marked)
        {
            // The contact is dropped before CollisionLeft is raised, so a handler already sees it
            // gone from the previous set.
            _prevCollisions.Remove(mark);

            _events.Get<EventHandler<CollisionEventArgs>>(E_COLLISION_LEFT)?.Invoke(this, new CollisionEventArgs(this, mark));
        }

        // Emptied so that the next update starts marking from the current contact set.
        _marked.Clear();
    }

    #endregion

    protected override void OnComponentActivated()
    {
        Node.WorldTransformChanged += OnTransformOrShapeChanged;
        OnTransformOrShapeChanged(null, null);
    }

    protected override void OnComponentDeactivated()
    {
        // The previous contacts are kept, and deactivation raises no CollisionLeft.
        Node.WorldTransformChanged -= OnTransformOrShapeChanged;
    }

    private void OnTransformOrShapeChanged(object? sender, EventArgs? e)
    {
        // Nothing is registered for a collider, so recomputing the world shape is enough and no
        // remove or re-add is needed.
        _transformedShape = (IBounded2DShape)Node.TransformShapeToWorld(Shape);
    }

    /// <summary>
    /// Copies Shape and CollisionMask only. The clone starts with no handlers and no contacts.
    /// </summary>
    protected override SceneComponent GetClone(IDictionary<object, object> clones)
    {
        var ret = new SceneCollider();
        ret.Shape = Shape;
        ret.CollisionMask = CollisionMask;
        return ret;
    }
}
