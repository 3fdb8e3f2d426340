using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Ixmeno.Collections;
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Performance;

namespace Ixmeno.Scene2D;

/// <summary>
/// A SceneNode is a positionable object in a 2D scene. It has a location, rotation, and scale.
/// It can have child nodes, and it can be parented to another node. and it can have components attached to it.
/// Components are objects that can be attached to a node to give it additional behavior.
/// </summary>
[ReflectiveEditing(Explicit = true)]
public partial class SceneNode : ICloneable<SceneNode>, ICloneable, IComplexCloneable<SceneNode>, IDisposable {
    /// <summary>
    /// Backing list for Children. Change it only through NodeChildren so that parent, root and
    /// activation state stay consistent.
    /// </summary>
    private readonly List<SceneNode> _children = new();
    private readonly List<SceneComponent> _components = new();
    /// <summary>
    /// Guards the lazy filling of the four transform caches. The has-flags are read outside the
    /// lock first, so a cache that is already built costs no lock.
    /// </summary>
    private readonly LockObject _cacheLock = new();
    // Relational State
    private SceneNode? _parent;
    /// <summary>
    /// Internal so the scene root can set itself on the nodes it owns directly. Elsewhere it is
    /// changed only through SetRootRecursive.
    /// </summary>
    internal SceneRoot? _root;
    private EventHandler<NodeEventArgs>? _childAddedEvent;
    private EventHandler<NodeEventArgs>? _childRemovedEvent;
    private EventHandler<ComponentEventArgs>? _componentAddedEvent;
    private EventHandler<ComponentEventArgs>? _componentRemovedEvent;
    // Transform Information
    private Vector2 p_location = Vector2.Zero;
    private Direction p_rotation = new(0);
    private Vector2 p_scale = Vector2.One;
    // State Information
    private bool p_selfActive = true;
    // Cache Information
    private Matrix _cachedLocalTransform;
    /// <summary>
    /// Each cached matrix is valid only while its flag is true. Transform setters clear the flags
    /// and never rebuild them eagerly.
    /// </summary>
    private bool _hasCachedLocalTransform;
    private Matrix _cachedInverseLocalTransform;
    private bool _hasCachedInverseLocalTransform;
    private Matrix _cachedWorldTransform;
    private bool _hasCachedWorldTransform;
    private Matrix _cachedInverseWorldTransform;
    private bool _hasCachedInverseWorldTransform;
    /// <summary>
    /// Cached activity of the parent chain. It is updated by OnParented, OnUnparenting and the
    /// parent's activate and deactivate notifications instead of being walked each time.
    /// </summary>
    private bool _parentIsActive;
    /// <summary>
    /// Creates a new instance of the <see cref="SceneNode"/> class.
    /// </summary>
    /// <param name="name">The name of the node.</param>
    public SceneNode(string name = "unnamed node") {
        Name = name;
        Children = new NodeChildren(this);
        Components = new NodeComponents(this);
        // A virtual call from the constructor: an override runs before the derived constructor
        // body, so it must not depend on the derived type's fields.
        _parentIsActive = GetInitParentIsActive();
    }
    /// <summary>
    /// Event raised when this node is about to be parented to another node.
    /// </summary>
    public event EventHandler<NodeEventArgs>? Parenting;
    /// <summary>
    /// Event raised when this node has been parented to another node.
    /// </summary>
    public event EventHandler<NodeEventArgs>? Parented;
    /// <summary>
    /// Event raised when this node is about to be removed from its parent.
    /// </summary>
    public event EventHandler<NodeEventArgs>? Unparenting;
    /// <summary>
    /// Event raised when this node has been removed from its parent.
    /// </summary>
    public event EventHandler<NodeEventArgs>? Unparented;
    /// <summary>
    /// Event raised when this node has been added to a game world.
    /// </summary>
    public event EventHandler<RootEventArgs>? Rooted;
    /// <summary>
    /// Event raised when this node is about to be removed from a game world.
    /// </summary>
    public event EventHandler<RootEventArgs>? Unrooting;
    /// <summary>
    /// Event raised whenever this node's local transformation has changed.
    /// </summary>
    public event EventHandler<EventArgs>? LocalTransformChanged;
    /// <summary>
    /// Event raised whenever this node's combined transformation has changed.
    /// </summary>
    public event EventHandler<EventArgs>? WorldTransformChanged;
    /// <summary>
    /// Event raised whenever this node has become active. This includes when this node is added to the game world in an
    /// active state, when this node is Parented to a node in an active state, and when the node becomes active by setting its <see cref="SelfActive"/> flag.
    /// </summary>
    public event EventHandler<EventArgs>? Activated;
    /// <summary>
    /// Event raised whenever this node has become inactive. This includes when this node is removed from the game world in an
    /// active state, when this node is removed from its parent node, and when the node becomes inactive by clearing its <see cref="SelfActive"/> flag.
    /// </summary>
    public event EventHandler<EventArgs>? Deactivated;
    /// <summary>
    /// The name of this node.
    /// </summary>
    [Editable] public string Name { get; set; }
    /// <summary>
    /// The parent node of this node. Null if this node is not a child node.
    /// </summary>
    [Editable]
    public virtual SceneNode? Parent {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _parent;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set {
            // Setting the same parent again does nothing and raises no events. Setting null only
            // detaches the node.
            if(!ReferenceEquals(_parent, value)) {
                // Removing before adding is needed because Insert throws for a child that still
                // has a parent.
                _parent?.Children.Remove(this);
                value?.Children.Add(this);
            }
        }
    }

    /// <summary>
    /// The root of this node. Null if this node is not currently part of any game world.
    /// </summary>
    [Editable]
    public SceneRoot? Root => _root;

    /// <summary>
    /// The child nodes of this node.
    /// </summary>
    [Editable]
    public NodeChildren Children { get; }

    /// <summary>
    /// The recursive child nodes of this node.
    /// </summary>
    [Editable]
    public IEnumerable<SceneNode> Descendants {
        get {
            // Yields this node first, then a depth-first pre-order walk. Changing the children
            // while enumerating can break the walk.
            yield return this;
            foreach(SceneNode child in _children) {
                foreach(SceneNode desc in child.Descendants) {
                    yield return desc;
                }
            }
        }
    }

    /// <summary>
    /// The components attached to this node.
    /// </summary>
    [Editable]
    public NodeComponents Components { get; }

    /// <summary>
    /// The recursive components attached to this node.
    /// </summary>
    [Editable]
    public IEnumerable<SceneComponent> DescendantComponents {
        get {
            // Includes this node's own components, because Descendants starts with this.
            foreach(SceneNode child in Descendants) {
                foreach(SceneComponent comp in child.Components) {
                    yield return comp;
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the location of this node relative to its parent.
    /// </summary>
    [Editable]
    public Vector2 Location {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => p_location;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set {
            // Equal values are skipped, so no cache is cleared and no event is raised.
            if(!value.Equals(in p_location)) {
                p_location = value;
                DoLocalTransformChanged();
            }
        }
    }

    /// <summary>
    /// Gets or sets the global location of this node. 
    /// </summary>
    public Vector2 WorldLocation {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Parent?.TransformPointToWorld(Location) ?? Location;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Location = Parent?.TransformPointFromWorld(value) ?? value;
    }

    /// <summary>
    /// Gets or sets the position of this node along the node's local x-axis.
    /// </summary>
    public float X {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Location.X;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Location = new Vector2(value, Location.Y);
    }

    public float WorldX {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => WorldLocation.X;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => WorldLocation = new Vector2(value, WorldLocation.Y);
    }

    /// <summary>
    /// Gets or sets the position of this node along the node's local y-axis.
    /// </summary>
    public float Y {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Location.Y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Location = new Vector2(Location.X, value);
    }

    public float WorldY {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => WorldLocation.Y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => WorldLocation = new Vector2(WorldLocation.X, value);
    }

    /// <summary>
    /// Gets or sets the rotation of this node relative to its parent.
    /// </summary>
    [Editable]
    public Direction Rotation {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => p_rotation;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set {
            // A change in rotation alone, by Direction equality, clears the caches and raises the
            // events.
            if(!value.Equals(p_rotation)) {
                p_rotation = value;
                DoLocalTransformChanged();
            }
        }
    }

    /// <summary>
    /// Gets or sets the global rotation of this node. 
    /// </summary>
    public Direction WorldRotation {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Parent?.TransformRotationToWorld(Rotation) ?? Rotation;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Rotation = Parent?.TransformRotationFromWorld(value) ?? value;
    }

    /// <summary>
    /// Gets or sets the scale of this node relative to its parent.
    /// </summary>
    [Editable]
    public Vector2 Scale {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => p_scale;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set {
            if(!value.Equals(in p_scale)) {
                p_scale = value;
                DoLocalTransformChanged();
            }
        }
    }

    public Vector2 WorldScale {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Parent?.TransformScaleToWorld(Scale) ?? Scale;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Scale = Parent?.TransformScaleFromWorld(value) ?? value;
    }

    /// <summary>
    /// Gets or sets the scaled width of this node relative to its parent.
    /// </summary>
    public float Width {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Scale.X;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Scale = new Vector2(value, Scale.Y);
    }

    public float WorldWidth {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => WorldScale.X;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => WorldScale = new Vector2(value, WorldScale.Y);
    }

    /// <summary>
    /// Gets or sets the scaled height of this node relative to its parent.
    /// </summary>
    public float Height {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Scale.Y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Scale = new Vector2(Scale.X, value);
    }

    public float WorldHeight {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => WorldScale.Y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => WorldScale = new Vector2(WorldScale.X, value);
    }

    /// <summary>
    /// Gets or sets the scale of this node relative to its parent. This property throws an exception on get if the scale is not uniform.
    /// </summary>
    public float UniformScale {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            var scale = Scale;
            // Exact float equality: scales such as 1.0 and 0.99999994 count as non-uniform and
            // make this throw.
            if(!scale.X.Equals(scale.Y)) {
                throw new InvalidOperationException("Cannot get the uniform scale because the scale is not uniform.");
            }
            return scale.X;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Scale = new Vector2(value, value);
    }

    public float WorldUniformScale {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            var scale = WorldScale;
            // World scale is built up by float math, so a uniform local scale can still come out
            // slightly non-uniform here and throw.
            if(!scale.X.Equals(scale.Y)) {
                throw new InvalidOperationException("Cannot get the uniform scale because the scale is not uniform.");
            }
            return scale.X;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => WorldScale = new Vector2(value, value);
    }

    /// <summary>
    /// Gets the composite transformation of this node relative to its parent.
    /// </summary>
    public Matrix LocalTransform {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            UpdateCachedLocalTransform();
            return _cachedLocalTransform;
        }
    }

    /// <summary>
    /// Gets the composite transformation to transform points from this node into its parent.
    /// </summary>
    public Matrix InverseLocalTransform {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            UpdateCachedInverseLocalTransform();
            return _cachedInverseLocalTransform;
        }
    }

    /// <summary>
    /// Gets the global transformation of this node.
    /// </summary>
    public Matrix WorldTransform {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            UpdateCachedWorldTransform();
            return _cachedWorldTransform;
        }
    }

    /// <summary>
    /// Gets the global transformation to transform points from world space into this node's local space.
    /// </summary>
    public Matrix InverseWorldTransform {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            UpdateCachedInverseWorldTransform();
            return _cachedInverseWorldTransform;
        }
    }

    /// <summary>
    /// Gets a value that indicates whether this node is currently active.
    /// </summary>
    [Editable]
    [MemberNotNullWhen(true, nameof(Root))]
    public virtual bool IsActive => _parentIsActive && SelfActive;

    /// <summary>
    /// Gets or sets a value that indicates whether this is individually active.
    /// </summary>
    [Editable]
    public bool SelfActive {
        get => p_selfActive;
        set {
            if(value != p_selfActive) {
                p_selfActive = value;
                // Whether the node is active changes only when the parent chain is active.
                // Otherwise flipping SelfActive raises nothing.
                if(_parentIsActive) {
                    if(value) {
                        InvokeActivated();
                    } else {
                        InvokeDeactivated();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disposes this node.
    /// </summary>
    /// <remarks>
    /// This method recursively disposes all child nodes and attached components.
    /// </remarks>
    public virtual void Dispose() {
        // Disposes the subtree depth-first. The nodes stay attached; nothing is removed from the
        // lists here.
        foreach(var child in Children) {
            child.Dispose();
        }
        foreach(var component in Components) {
            (component as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Gets the location of this node relative to a specific node.
    /// </summary>
    /// <param name="relativeTo">The other node to find the location in relation to. If null, the parent node is used.</param>
    public Vector2 GetLocation(SceneNode? relativeTo = null) {
        // A null relativeTo or the parent itself means parent space, so the stored value is
        // returned with no matrix math.
        if(relativeTo != null && !ReferenceEquals(relativeTo, Parent)) {
            // This node's origin is carried through world space into relativeTo's local space.
            return relativeTo.TransformPointFrom(Vector2.Zero, this);
        }
        return Location;
    }

    /// <summary>
    /// Gets the X value of this node's position relative to a specific node.
    /// </summary>
    /// <param name="relativeTo">The other node to find the location in relation to. If null, the parent node is used.</param>
    public float GetX(SceneNode? relativeTo = null) {
        return GetLocation(relativeTo).X;
    }

    /// <summary>
    /// Gets the Y value of this node's position relative to a specific node.
    /// </summary>
    /// <param name="relativeTo">The other node to find the location in relation to. If null, the parent node is used.</param>
    public float GetY(SceneNode? relativeTo = null) {
        return GetLocation(relativeTo).Y;
    }

    /// <summary>
    /// Gets the rotation of this node relative to a specific node.
    /// </summary>
    /// <param name="relativeTo">The other node to find the rotation in relation to. If null, the parent node is used.</param>
    public Direction GetRotation(SceneNode? relativeTo = null) {
        if(relativeTo != null && !ReferenceEquals(relativeTo, Parent)) {
            return relativeTo.TransformRotationFrom(new Direction(0), this);
        }
        return Rotation;
    }

    /// <summary>
    /// Gets the scale of this node relative to a specific node.
    /// </summary>
    /// <param name="relativeTo">The other node to find the scale in relation to. If null, the parent node is used.</param>
    public Vector2 GetScale(SceneNode? relativeTo = null) {
        if(relativeTo != null && !ReferenceEquals(relativeTo, Parent)) {
            return relativeTo.TransformScaleFrom(Vector2.One, this);
        }
        return Scale;
    }

    /// <summary>
    /// Gets the scaled width of this node relative to a specific node.
    /// </summary>
    /// <param name="relativeTo">The other node to find the scaled width in relation to. If null, the parent node is used.</param>
    public float GetWidth(SceneNode? relativeTo = null) {
        return GetScale(relativeTo).X;
    }

    /// <summary>
    /// Gets the scaled height of this node relative to a specific node.
    /// </summary>
    /// <param name="relativeTo">The other node to find the scaled height in relation to. If null, the parent node is used.</param>
    public float GetHeight(SceneNode? relativeTo = null) {
        return GetScale(relativeTo).Y;
    }

    /// <summary>
    /// Sets the local location and rotation transformation of this node.
    /// </summary>
    /// <param name="location">The new location of this node.</param>
    /// <param name="rotation">The new rotation of this node.</param>
    /// <param name="relativeTo">The other node for the specified transformation to be relative to. If null, the parent node is used.</param>
    public void SetTransform(Vector2 location, Direction rotation, SceneNode? relativeTo = null) {
        if(relativeTo != null && !ReferenceEquals(relativeTo, Parent)) {
            // With no parent, the static EMPTY_NODE stands in for world space. Its identity
            // transform assumes that EMPTY_NODE is never moved or given a parent.
            var myParent = Parent ?? EMPTY_NODE;
            location = myParent.TransformPointFrom(location, relativeTo);
            rotation = myParent.TransformRotationFrom(rotation, relativeTo);
        }
        // Location and rotation are written together with one change notification, so a combined
        // change raises each event once instead of twice.
        if(!location.Equals(in p_location) || !rotation.Equals(p_rotation)) {
            p_location = location;
            p_rotation = rotation;
            DoLocalTransformChanged();
        }
    }

    /// <summary>
    /// Sets the local location, rotation, and scale transformation of this node.
    /// </summary>
    /// <param name="location">The new location of this node.</param>
    /// <param name="rotation">The new rotation of this node.</param>
    /// <param name="scale">The new scale of this node.</param>
    /// <param name="relativeTo">The other node for the specified transformation to be relative to. If null, the parent node is used.</param>
    public void SetTransform(Vector2 location, Direction rotation, Vector2 scale, SceneNode? relativeTo = null) {
        if(relativeTo != null && !ReferenceEquals(relativeTo, Parent)) {
            var myParent = Parent ?? EMPTY_NODE;
            location = myParent.TransformPointFrom(location, relativeTo);
            rotation = myParent.TransformRotationFrom(rotation, relativeTo);
            scale = myParent.TransformScaleFrom(scale, relativeTo);
        }
        if(!location.Equals(in p_location) || !rotation.Equals(p_rotation) || !scale.Equals(in p_scale)) {
            p_location = location;
            p_rotation = rotation;
            p_scale = scale;
            DoLocalTransformChanged();
        }
    }

    /// <summary>
    /// Sets the local location, rotation, and scale transformation of this node.
    /// </summary>
    /// <param name="location">The new location of this node.</param>
    /// <param name="rotation">The new rotation of this node.</param>
    /// <param name="uniformScale">The new uniform scale of this node.</param>
    /// <param name="relativeTo">The other node for the specified transformation to be relative to. If null, the parent node is used.</param>
    public void SetTransform(Vector2 location, Direction rotation, float uniformScale, SceneNode? relativeTo = null) {
        SetTransform(location, rotation, new Vector2(uniformScale, uniformScale), relativeTo);
    }

    /// <summary>
    /// Sets the location of this node relative to a specific node.
    /// </summary>
    /// <param name="location">The new location to set.</param>
    /// <param name="relativeTo">The other node for the specified location to be relative to. If null, the parent node is used.</param>
    public void SetLocation(Vector2 location, SceneNode? relativeTo = null) {
        if(relativeTo != null && !ReferenceEquals(relativeTo, Parent)) {
            Location = (Parent ?? EMPTY_NODE).TransformPointFrom(location, relativeTo);
        } else {
            Location = location;
        }
    }

    /// <summary>
    /// Sets the location of this node relative to a specific node.
    /// </summary>
    /// <param name="x">The new X coordinate of this node's location.</param>
    /// <param name="y">The new Y coordinate of this node's location.</param>
    /// <param name="relativeTo">The other node for the specified location to be relative to. If null, the parent node is used.</param>
    public void SetLocation(float x, float y, SceneNode? relativeTo = null) {
        SetLocation(new Vector2(x, y), relativeTo);
    }

    /// <summary>
    /// Sets the X coordinate of the location of this node relative to a specific node.
    /// </summary>
    /// <param name="x">The new X value of this node.</param>
    /// <param name="relativeTo">The other node for the specified location to be relative to. If null, the parent node is used.</param>
    public void SetX(float x, SceneNode? relativeTo = null) {
        // Reads the current Y in the same space, so only X changes there.
        SetLocation(x, GetY(relativeTo), relativeTo);
    }

    /// <summary>
    /// Sets the Y coordinate of the location of this node relative to a specific node.
    /// </summary>
    /// <param name="y">The new Y value of this node.</param>
    /// <param name="relativeTo">The other node for the specified location to be relative to. If null, the parent node is used.</param>
    public void SetY(float y, SceneNode? relativeTo = null) {
        SetLocation(GetX(relativeTo), y, relativeTo);
    }

    /// <summary>
    /// Sets the rotation of this node relative to a specific node.
    /// </summary>
    /// <param name="rotation">The new rotation of this node.</param>
    /// <param name="relativeTo">The other node for the specified rotation to be relative to. If null, the parent node is used.</param>
    public void SetRotation(Direction rotation, SceneNode? relativeTo = null) {
        if(relativeTo != null && !ReferenceEquals(relativeTo, Parent)) {
            Rotation = (Parent ?? EMPTY_NODE).TransformRotationFrom(rotation, relativeTo);
        } else {
            Rotation = rotation;
        }
    }

    /// <summary>
    /// Sets the scale of this node relative to a specific node.
    /// </summary>
    /// <param name="scale">The new scale of the node.</param>
    /// <param name="relativeTo">The other node for the specified scale to be relative to. If null, the parent node is used.</param>
    public void SetScale(Vector2 scale, SceneNode? relativeTo = null) {
        if(relativeTo != null && !ReferenceEquals(relativeTo, Parent)) {
            Scale = (Parent ?? EMPTY_NODE).TransformScaleFrom(scale, relativeTo);
        } else {
            Scale = scale;
        }
    }

    /// <summary>
    /// Sets the scale of this node relative to a specific node.
    /// </summary>
    /// <param name="width">The new width of this node.</param>
    /// <param name="height">The new height of this node.</param>
    /// <param name="relativeTo">The other node for the specified scale to be relative to. If null, the parent node is used.</param>
    public void SetScale(float width, float height, SceneNode? relativeTo = null) {
        SetScale(new Vector2(width, height), relativeTo);
    }

    /// <summary>
    /// Sets the scaled width of this node relative to a specific node.
    /// </summary>
    /// <param name="width">The new width to set.</param>
    /// <param name="relativeTo">The other node for the specified scale to be relative to. If null, the parent node is used.</param>
    public void SetWidth(float width, SceneNode? relativeTo = null) {
        // Keeps the height in relativeTo space while replacing the width.
        SetScale(width, GetHeight(relativeTo), relativeTo);
    }

    /// <summary>
    /// Sets the scaled height of this node relative to a specific node.
    /// </summary>
    /// <param name="height">The new height to set.</param>
    /// <param name="relativeTo">The other node for the specified scale to be relative to. If null, the parent node is used.</param>
    public void SetHeight(float height, SceneNode? relativeTo = null) {
        SetScale(GetWidth(relativeTo), height, relativeTo);
    }

    /// <summary>
    /// Sets the rotation to look at a specific node.
    /// </summary>
    public void LookAt(SceneNode node, Angle offset = default) {
        // Target location in this node's parent space, the same space as Location, so DirectionTo
        // compares like with like.
        Vector2 nodeLoc = node.GetLocation(Parent ?? EMPTY_NODE);
        // The offset is added after the direction is worked out. Example: a target straight along
        // +X with an offset of 90 gives a rotation of 0 + 90.
        Rotation = Location.DirectionTo(nodeLoc) + (float)offset;
    }

    public Vector2 TransformPointToWorld(Vector2 point) {
        UpdateCachedWorldTransform();
        return _cachedWorldTransform.TransformPoint(point);
    }

    public Vector2 TransformPointFromWorld(Vector2 point) {
        UpdateCachedInverseWorldTransform();
        return _cachedInverseWorldTransform.TransformPoint(point);
    }

    public Vector2 TransformPointFrom(Vector2 point, SceneNode node) {
        if(node == null) {
            throw new ArgumentNullException(nameof(node));
        }
        if(ReferenceEquals(node, this)) {
            return point;
        }
        // Goes through world space: node's local to world, then world to this node's local.
        return TransformPointFromWorld(node.TransformPointToWorld(point));
    }


    public T TransformShapeToWorld<T>(T shape) where T : IShape {
        UpdateCachedWorldTransform();
        return _cachedWorldTransform.TransformShape(shape);
    }

    public T TransformShapeFromWorld<T>(T shape) where T : IShape {
        UpdateCachedInverseWorldTransform();
        return _cachedInverseWorldTransform.TransformShape(shape);
    }

    public T TransformShapeFrom<T>(T shape, SceneNode node) where T : IShape {
        if(node == null) {
            throw new ArgumentNullException(nameof(node));
        }
        if(ReferenceEquals(node, this)) {
            return shape;
        }
        return TransformShapeFromWorld(node.TransformShapeToWorld(shape));
    }

    public Vector2 TransformOffsetToWorld(Vector2 offset) {
        UpdateCachedWorldTransform();
        return _cachedWorldTransform.TransformOffset(offset);
    }

    public Vector2 TransformOffsetFromWorld(Vector2 offset) {
        UpdateCachedInverseWorldTransform();
        return _cachedInverseWorldTransform.TransformOffset(offset);
    }

    /// <summary>
    /// Unlike the other From methods, a null node is not checked here. It fails on the member call
    /// instead of throwing ArgumentNullException.
    /// </summary>
    public Vector2 TransformOffsetFrom(Vector2 offset, SceneNode node) {
        if(ReferenceEquals(node, this)) {
            return offset;
        }
        return TransformOffsetFromWorld(node.TransformOffsetToWorld(offset));
    }

    public Direction TransformRotationToWorld(Direction rotation) {
        // Recursive sum up the parent chain, so the cost grows with depth. Nothing is cached,
        // unlike the matrices.
        return rotation + GetCumulativeRotation();
    }

    public Direction TransformRotationFromWorld(Direction rotation) {
        return rotation - GetCumulativeRotation();
    }

    public Direction TransformRotationFrom(Direction rotation, SceneNode node) {
        if(node == null) {
            throw new ArgumentNullException(nameof(node));
        }
        if(ReferenceEquals(node, this)) {
            return rotation;
        }
        return TransformRotationFromWorld(node.TransformRotationToWorld(rotation));
    }

    public float TransformScaleToWorld(float scale) {
        // Uses only the X component of the cumulative scaling, so with non-uniform parent scaling
        // the Y part is ignored.
        return scale * GetCumulativeScaling().X;
    }

    public float TransformScaleFromWorld(float scale) {
        // Divides by the X scaling; a zero scale along the chain gives infinity or NaN.
        return scale / GetCumulativeScaling().X;
    }

    public float TransformScaleFrom(float scale, SceneNode node) {
        if(node == null) {
            throw new ArgumentNullException(nameof(node));
        }
        if(!ReferenceEquals(node, this)) {
            // Example: node X scaling 2, this node 4, scale 3 gives 3 * 2 / 4 = 1.5.
            scale *= node.GetCumulativeScaling().X;
            scale = scale / GetCumulativeScaling().X;
        }
        return scale;
    }


    public override string ToString() => $"{{{Name}}}";

    /// <summary>
    /// Clones this node.
    /// </summary>
    /// <returns>The cloned copy of this node.</returns>
    public virtual SceneNode Clone() {
        var cloneMap = new Dictionary<object, object>();
        return Clone(cloneMap);
    }

    /// <summary>
    /// Clones this node.
    /// </summary>
    /// <param name="clones">The mapping of specific cloned objects.</param>
    /// <returns>The cloned copy of this node.</returns>
    public SceneNode Clone(IDictionary<object, object> clones) {
        // The clone map ties each source object to its copy, so shared or cyclic references made
        // during cloning resolve to one clone.
        if(clones == null) {
            throw new ArgumentNullException(nameof(clones));
        }
        // An object cloned already in this pass is returned as is, so shared references stay
        // shared in the copy.
        if(clones.TryGetValue(this, out object? value)) {
            return (SceneNode)value;
        }
        SceneNode clone = GetNewCloneableInstance();
        // Registered before the components and children are cloned, so references back to this
        // node inside them find the clone instead of recursing.
        clones.Add(this, clone);
        clone.Name = this.Name;
        clone.Location = this.Location;
        clone.Rotation = this.Rotation;
        clone.Scale = this.Scale;
        // Set while the clone has no parent, so the clone raises no activation events yet.
        clone.SelfActive = this.SelfActive;
        foreach(SceneComponent component in Components) {
            // Components come before children, so a component clone that points at a child node
            // creates that child through the map, and the later child loop reuses it.
            clone.Components.Add(component.Clone(clones));
        }
        foreach(SceneNode child in Children) {
            clone.Children.Add(child.Clone(clones));
        }
        return clone!;
    }

    object ICloneable.Clone() => Clone();

    /// <summary>
    /// Instantiates a new scene node that has this as a parent.
    /// </summary>
    /// <param name="name">The name of the child to be instantiated.</param>
    /// <param name="location">The location to instantiate the child node at.</param>
    /// <param name="rotation">The rotation to instantiate the child node at.</param>
    /// <returns>The instantiated node.</returns>
    public SceneNode InstantiateChild(string name = "unnamed node", Vector2 location = new(), Direction rotation = new()) {
        // The initializer sets Parent before Location and Rotation, so the node is attached first
        // and then moved, raising transform events twice.
        var result = new SceneNode(name) {
            Parent = this,
            Location = location,
            Rotation = rotation
        };
        return result;
    }

    /// <summary>
    /// Instantiates a new scene node that has this as a parent by cloning the given node.
    /// </summary>
    /// <param name="prototype">The node to instantiate from.</param>
    /// <returns>The instantiated node.</returns>
    public SceneNode InstantiateChild(SceneNode prototype) {
        if(prototype == null) {
            throw new ArgumentNullException(nameof(prototype));
        }
        var result = prototype.Clone();
        // Attached before any change; this overload keeps the prototype's local transform, now
        // read relative to this node.
        result.Parent = this;
        return result;
    }

    /// <summary>
    /// Instantiates a new scene node that has this as a parent by cloning the given node.
    /// </summary>
    /// <param name="prototype">The node to instantiate from.</param>
    /// <param name="location">The location to instantiate the child node at.</param>
    /// <param name="rotation">The rotation to instantiate the child node at.</param>
    /// <returns>The instantiated node.</returns>
    public SceneNode InstantiateChild(SceneNode prototype, Vector2 location, Direction rotation) {
        if(prototype == null) {
            throw new ArgumentNullException(nameof(prototype));
        }
        var result = prototype.Clone();
        result.Parent = this;
        result.Location = location;
        result.Rotation = rotation;
        return result;
    }

    private void SetRootRecursive(SceneRoot? root) {
        // Returns early if the root is already this one, which also skips the subtree. This relies
        // on every descendant always sharing its parent's root.
        if(!ReferenceEquals(_root, root)) {
            if(_root != null) {
                // Unrooting fires while _root still holds the old root, so handlers can still
                // reach it.
                Unrooting?.Invoke(this, new(_root));
            }
            _root = root;
            if(_root != null) {
                Rooted?.Invoke(this, new(_root));
            }
            foreach(SceneNode otherNode in _children) {
                otherNode.SetRootRecursive(root);
            }
        }
    }


    private void UpdateCachedLocalTransform() {
        if(!_hasCachedLocalTransform) {
            lock(_cacheLock) {
                if(!_hasCachedLocalTransform) {
                    // The matrix is built from scale, rotation and location, the same three values
                    // DoLocalTransformChanged watches for invalidation.
                    _cachedLocalTransform = Matrix.Transformation2D(Scale, (float)Rotation, Location);
                    _hasCachedLocalTransform = true;
                }
            }
        }
    }

    private void UpdateCachedInverseLocalTransform() {
        if(!_hasCachedInverseLocalTransform) {
            lock(_cacheLock) {
                if(!_hasCachedInverseLocalTransform) {
                    _cachedInverseLocalTransform = Matrix.InverseTransformation2D(Scale, (float)Rotation, Location);
                    _hasCachedInverseLocalTransform = true;
                }
            }
        }
    }

    private void UpdateCachedWorldTransform() {
        if(!_hasCachedWorldTransform) {
            lock(_cacheLock) {
                if(!_hasCachedWorldTransform) {
                    UpdateCachedLocalTransform();
                    // The world matrix is the parent's world combined with this local one. This
                    // recurses up the chain, so a deep tree fills every ancestor's cache.
                    _cachedWorldTransform = _parent?.GetChildWorldTransform(_cachedLocalTransform) ?? _cachedLocalTransform;
                    _hasCachedWorldTransform = true;
                }
            }
        }
    }

    private void UpdateCachedInverseWorldTransform() {
        if(!_hasCachedInverseWorldTransform) {
            lock(_cacheLock) {
                if(!_hasCachedInverseWorldTransform) {
                    UpdateCachedInverseLocalTransform();
                    _cachedInverseWorldTransform = _parent?.GetChildInverseWorldTransform(_cachedInverseLocalTransform) ?? _cachedInverseLocalTransform;
                    _hasCachedInverseWorldTransform = true;
                }
            }
        }
    }

    private float GetCumulativeRotation() {
        float result = (float)Rotation;
        if(Parent != null) {
            result += Parent.GetCumulativeRotation();
        }
        return result;
    }

    private void OnParented() {
        // The world matrix now depends on the new parent, so the caches are cleared and the
        // children are told.
        DoWorldTransformChanged();
        // The parent's full IsActive, not just its SelfActive, so a child under an inactive
        // ancestor stays inactive.
        _parentIsActive = _parent!.IsActive;
        if(_parentIsActive && SelfActive) {
            InvokeActivated();
        }
    }

    private void OnUnparenting() {
        // When the parent chain was already inactive, nothing was active, so no Deactivated is
        // raised.
        if(_parentIsActive) {
            _parentIsActive = false;
            if(SelfActive) {
                InvokeDeactivated();
            }
        }
    }

    private void OnParentWorldTransformChanged() {
        DoWorldTransformChanged();
    }

    private void OnParentActivated() {
        if(!_parentIsActive) {
            _parentIsActive = true;
            if(SelfActive) {
                InvokeActivated();
            }
        }
    }

    private void OnParentDeactivated() {
        if(_parentIsActive) {
            _parentIsActive = false;
            if(SelfActive) {
                InvokeDeactivated();
            }
        }
    }

    private void DoLocalTransformChanged() {
        // Clear cache
        _hasCachedLocalTransform = false;
        _hasCachedInverseLocalTransform = false;
        // Event
        LocalTransformChanged?.Invoke(this, EventArgs.Empty);
        // Propagate transform change to children
        DoWorldTransformChanged();
    }

    private void DoWorldTransformChanged() {
        // Clear cache
        _hasCachedWorldTransform = false;
        _hasCachedInverseWorldTransform = false;
        // Propagate transform change to children
        int childrenCount = _children.Count;
        for(int c = 0; c < childrenCount; c++) {
            _children[c].OnParentWorldTransformChanged();
        }
        // Event
        WorldTransformChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Initialization help to get the initial state for _parentIsActive.
    /// </summary>
    protected virtual bool GetInitParentIsActive() => false;

    /// <summary>
    /// Helper method to create a new instance of the node for cloning.
    /// </summary>
    /// <returns>The new instance.</returns>
    protected virtual SceneNode GetNewCloneableInstance() => new("unnamed node");

    private void InvokeActivated() {
        int count = _components.Count;
        for(int i = 0; i < count; i++) {
            // Components are notified before child nodes, and the node's own Activated event fires
            // last, after the whole subtree.
            _components[i].OnNodeActivated();
        }
        count = _children.Count;
        for(int i = 0; i < count; i++) {
            _children[i].OnParentActivated();
        }
        Activated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Same order as activation: components, then children, then the node's own Deactivated event.
    /// </summary>
    private void InvokeDeactivated() {
        int count = _components.Count;
        for(int i = 0; i < count; i++) {
            _components[i].OnNodeDeactivated();
        }
        count = _children.Count;
        for(int i = 0; i < count; i++) {
            _children[i].OnParentDeactivated();
        }
        Deactivated?.Invoke(this, EventArgs.Empty);
    }

    private static readonly SceneNode EMPTY_NODE = new("unnamed node");
}

public partial class SceneNode {
    /// <summary>
    /// Children list that keeps parent links, root membership and activation in step; every add and
    /// remove goes through Insert and RemoveAt so their side effects always run.
    /// </summary>
    public class NodeChildren : ListBase<SceneNode> {
        private readonly SceneNode _node;
        public event EventHandler<NodeEventArgs>? Added {
            add => _node._childAddedEvent += value;
            remove => _node._childAddedEvent -= value;
        }
        public event EventHandler<NodeEventArgs>? Removed {
            add => _node._childRemovedEvent += value;
            remove => _node._childRemovedEvent -= value;
        }
        public NodeChildren(SceneNode node) {
            if(node == null) {
                throw new ArgumentNullException(nameof(node));
            }
            _node = node;
        }
        public override int Count => _node._children.Count;
        /// <summary>
        /// The setter goes through RemoveAt and Insert, so the old child is detached and the new
        /// one attached with all events. A new child that already has a parent throws only after
        /// the old child has been removed.
        /// </summary>
        public override SceneNode this[int index] {
            get => _node._children[index];
            set {
                RemoveAt(index);
                Insert(index, value);
            }
        }
        /// <summary>
        /// Removing one at a time from the end makes each child go through RemoveAt, so each one
        /// gets its unparent, unroot and deactivate events instead of the list being wiped
        /// silently.
        /// </summary>
        public override void Clear() {
            // Dumb but only way to ensure semantics
            while(Count > 0) {
                RemoveAt(Count - 1);
            }
        }
        public override void Insert(int index, SceneNode child) {
            if(child == null) {
                throw new ArgumentNullException(nameof(child));
            }
            // A node can have only one parent. Reparenting must remove the child first, which the
            // Parent setter does by removing before it adds.
            if(child._parent != null) {
                throw new InvalidOperationException("The specified child must first be removed from its parent before being added to a new OTParentNode.");
            }
            // Attaching
            child.Parenting?.Invoke(child, new(_node));
            // Order matters: the child is put in the list and linked before the root is set, so
            // Rooted handlers already see the new parent. OnParented then reads the parent's
            // IsActive, and after that the Parented and Added events fire on a fully attached
            // child.
            _node._children.Insert(index, child);
            child._parent = _node;
            child.SetRootRecursive(_node.Root);
            child.OnParented();
            child.Parented?.Invoke(child, new(_node));
            _node._childAddedEvent?.Invoke(_node, new(child));
        }
        public override void RemoveAt(int index) {
            // An index out of range throws here, before any event has fired.
            SceneNode child = _node._children[index];
            // Detaching
            child.Unparenting?.Invoke(child, new(_node));
            // Deactivation runs while the child is still linked, so Deactivated handlers can still
            // see the parent and root. The link is cleared only after that.
            child.OnUnparenting();
            _node._children.RemoveAt(index);
            child._parent = null;
            // Clearing the root walks the whole subtree, so each descendant raises Unrooting once.
            child.SetRootRecursive(null);
            child.Unparented?.Invoke(child, new(_node));
            _node._childRemovedEvent?.Invoke(_node, new(child));
        }
    }
    /// <summary>
    /// Component set whose add and remove keep component._node matched to membership in the owning
    /// node's list.
    /// </summary>
    public class NodeComponents : CollectionBase<SceneComponent> {
        private readonly SceneNode _node;
        public event EventHandler<ComponentEventArgs>? Added {
            add => _node._componentAddedEvent += value;
            remove => _node._componentAddedEvent -= value;
        }
        public event EventHandler<ComponentEventArgs>? Removed {
            add => _node._componentRemovedEvent += value;
            remove => _node._componentRemovedEvent -= value;
        }
        public NodeComponents(SceneNode node) {
            if(node == null) {
                throw new ArgumentNullException(nameof(node));
            }
            _node = node;
        }
        public override int Count => _node._components.Count;
        public override void Add(SceneComponent component) {
            if(component == null) {
                throw new ArgumentNullException(nameof(component));
            }
            // A component can belong to only one node at a time. It must be removed from its old
            // node before it is added to another.
            if(component.Node != null) {
                throw new InvalidOperationException("The specified component is already attached to a node.");
            }
            // Attaching
            component.InvokeAttaching(_node);
            // The component is added to the list before _node is set and before InvokeAttached, so
            // Attached handlers see it as a member of the node.
            _node._components.Add(component);
            component._node = _node;
            component.InvokeAttached(_node);
            _node._componentAddedEvent?.Invoke(_node, new(component));
        }
        public override void Clear() {
            // Dumb but only way to ensure semantics
            while(Count > 0) {
                // First() fetches a new enumerator on each pass, so nothing enumerates a list
                // while it is being changed.
                Remove(this.First());
            }
        }
        public override bool Remove(SceneComponent component) {
            if(component == null) {
                throw new ArgumentNullException(nameof(component));
            }
            // Returns false when the component belongs to another node or to no node, and nothing
            // is changed in that case.
            if(!ReferenceEquals(component.Node, _node)) {
                return false;
            }
            // Detaching
            component.InvokeDetaching(_node);
            // _node is cleared before the list removal. Detached handlers therefore see the
            // component as already unattached.
            component._node = null;
            _node._components.Remove(component);
            component.InvokeDetached(_node);
            _node._componentRemovedEvent?.Invoke(_node, new(component));
            return true;
        }
        public override IEnumerator<SceneComponent> GetEnumerator() {
            return _node._components.GetEnumerator();
        }
        /// <summary>
        /// Returns the first component in attach order that is an instance of type, subclasses
        /// included. Throws when none matches; use TryGet to avoid the exception.
        /// </summary>
        public SceneComponent Get(Type type) {
            if(type == null) {
                throw new ArgumentNullException(nameof(type));
            }
            int compsCount = _node._components.Count;
            for(int c = 0; c < compsCount; c++) {
                SceneComponent comp = _node._components[c];
                if(type.IsInstanceOfType(comp)) {
                    return comp;
                }
            }
            throw new InvalidOperationException($"There are no scene components of type {type}.");
        }
        /// <summary>
        /// Same first-match rule as Get(Type), using an 'is T' check.
        /// </summary>
        public T Get<T>() where T : SceneComponent {
            int compsCount = _node._components.Count;
            for(int c = 0; c < compsCount; c++) {
                SceneComponent comp = _node._components[c];
                if(comp is T result) {
                    return result;
                }
            }
            throw new InvalidOperationException($"There are no scene components of type {typeof(T)}.");
        }
        /// <summary>
        /// Works like Get(Type) but returns false instead of throwing when nothing matches.
        /// </summary>
        public bool TryGet(Type type, [MaybeNullWhen(false)] out SceneComponent component) {
            if(type == null) {
                throw new ArgumentNullException(nameof(type));
            }
            int compsCount = _node._components.Count;
            for(int c = 0; c < compsCount; c++) {
                SceneComponent comp = _node._components[c];
                if(type.IsInstanceOfType(comp)) {
                    component = comp;
                    return true;
                }
            }
            component = null;
            return false;
        }
        public bool TryGet<T>([MaybeNullWhen(false)] out T component) where T : SceneComponent {
            int compsCount = _node._components.Count;
            for(int c = 0; c < compsCount; c++) {
                SceneComponent comp = _node._components[c];
                if(comp is T result) {
                    component = result;
                    return true;
                }
            }
            component = null;
            return false;
        }
        public bool Has(Type type) {
            if(type == null) {
                throw new ArgumentNullException(nameof(type));
            }
            int compsCount = _node._components.Count;
            for(int c = 0; c < compsCount; c++) {
                SceneComponent comp = _node._components[c];
                if(type.IsInstanceOfType(comp)) {
                    return true;
                }
            }
            return false;
        }
        public bool Has<T>() where T : SceneComponent {
            int compsCount = _node._components.Count;
            for(int c = 0; c < compsCount; c++) {
                SceneComponent comp = _node._components[c];
                if(comp is T) {
                    return true;
                }
            }
            return false;
        }
    }
}
