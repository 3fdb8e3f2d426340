/*
 * Base class for scene objects that can draw, update, fixed-update and take input, turning on only
 * the capabilities a concrete type actually overrides. On construction it works out, once per
 * concrete type, which virtual methods are overridden, and allocates a field bag for each of them,
 * so later capability checks are simple null tests. Attaching to and detaching from a node, and
 * activation changes, arrive through the internal Invoke and OnNode methods. Activating registers
 * the component in its root's bucketed collections, and deactivating removes it. The explicit
 * interface methods wrap each overridden method with queued one-time callbacks, before and after
 * events, and counters for the Until tasks.
 */
using Ixmeno.Async;
using Ixmeno.Geometry;
using Ixmeno.Performance;
using Ixmeno.Timing;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Serialization;

namespace Ixmeno.Scene2D;

/// <summary>
/// Capabilities are fixed per concrete type at construction. Using a member of a capability the
/// type did not override throws InvalidOperationException, with two exceptions: the Enabled getters
/// return false, and setting an Enabled flag to false is ignored.
/// </summary>
public abstract class SceneComponent : IRenderableSceneObject, IUpdateableSceneObject, IFixedUpdateableSceneObject, IInputableSceneObject, IComplexCloneable<SceneComponent>
{
    /// <summary>
    /// Holds one OverrideInfo per concrete type, filled the first time that type is constructed.
    /// Every access takes a lock on the dictionary itself.
    /// </summary>
    private static readonly Dictionary<Type, OverrideInfo> s_overrideInfos = new();

    /// <summary>
    /// Draw state. It is allocated only when the concrete type overrides Draw.
    /// </summary>
    private class DrawFields
    {
        /// <summary>
        /// Stored here and exposed through IRenderableSceneObject.RenderBucket. Unlike the other
        /// bucket fields, changing it triggers no re-registration in this class.
        /// </summary>
        public int _renderBucket;
        /// <summary>
        /// Kept in 0..31 by the RenderLayer setter, and passed to BoundedRenderables on every Move
        /// and AddGetKey.
        /// </summary>
        public int _renderLayer;
        public bool _renderingEnabled = true;
        /// <summary>
        /// Pending one-time scene draw callbacks. An entry stays in the list until it has run, so
        /// OnActivated can register it again with whatever root the component is under at that
        /// time.
        /// </summary>
        public List<DrawCallback>? _preSceneDrawCallbacksAdded;
        public List<DrawCallback>? _postSceneDrawCallbacksAdded;
        /// <summary>
        /// Three states. -1 means GetRenderBounds is not overridden, and IsRenderBounded stays
        /// false for good. 0 means no re-bound is queued. 1 means one is queued. SetNeedsReBound
        /// moves 0 to 1 by compare-exchange, and ReBound or OnDeactivated set it back to 0.
        /// </summary>
        public int _needsReBound;
        /// <summary>
        /// The key returned by BoundedRenderables.AddGetKey while the component is in that
        /// collection, and null otherwise. Move and Remove need this key.
        /// </summary>
        public int? _curKey;
        /// <summary>
        /// Per-component queues that the Draw wrapper drains completely on each pass: the pre queue
        /// before Draw, the post queue after it.
        /// </summary>
        public ConcurrentQueue<DrawCallback>? _preDrawCallbacks;
        public ConcurrentQueue<DrawCallback>? _postDrawCallbacks;
        /// <summary>
        /// Cached delegates registered with the root, one per component. Each carries the user
        /// callback as custom data, so many pending callbacks share one delegate instance.
        /// </summary>
        public SceneDrawCallback? _onScenePreDrawCallback;
        public SceneDrawCallback? _onScenePostDrawCallback;
        /// <summary>
        /// Cached delegate for ReBound, so SetNeedsReBound queues the same instance every time.
        /// </summary>
        public DrawCallback? _reBoundCallback;
        /// <summary>
        /// Counters incremented around each Draw. They are created only when an UntilDraw or
        /// UntilAfterDraw task is requested, so until then the wrapper pays only a null check.
        /// </summary>
        public UntilValueTaskQueue<int>? _drawTasks;
        public UntilValueTaskQueue<int>? _afterDrawTasks;

        public DrawFields(bool overridesGetRenderBounds)
        {
            // Without a GetRenderBounds override the state starts at -1, so IsRenderBounded, which
            // tests for 0 or more, stays false for this component's whole life.
            if (!overridesGetRenderBounds)
            {
                _needsReBound = -1;
            }
        }
    }

    /// <summary>
    /// Update state, allocated only when the concrete type overrides Update. The fixed-update and
    /// input bags follow the same layout.
    /// </summary>
    private class UpdateFields
    {
        /// <summary>
        /// The bucket requested for the component. The bucket it is actually registered under is
        /// kept separately in _curUpdateBucket.
        /// </summary>
        public int _updateBucket;
        public bool _updatingEnabled = true;
        public List<UpdateCallback>? _preSceneUpdateCallbacksAdded;
        public List<UpdateCallback>? _postSceneUpdateCallbacksAdded;
        /// <summary>
        /// The bucket under which the component is currently registered in RootNode.Updateables, or
        /// null when it is not registered. It is kept apart from _updateBucket so that after the
        /// bucket changes, the old entry can still be found and removed.
        /// </summary>
        public int? _curUpdateBucket;
        public ConcurrentQueue<UpdateCallback>? _preUpdateCallbacks;
        public ConcurrentQueue<UpdateCallback>? _postUpdateCallbacks;
        public SceneUpdateCallback? _onScenePreUpdateCallback;
        public SceneUpdateCallback? _onScenePostUpdateCallback;

        public UntilValueTaskQueue<int>? _updateTasks;
        public UntilValueTaskQueue<int>? _afterUpdateTasks;
    }

    /// <summary>
    /// Fixed-update state, allocated only when the concrete type overrides FixedUpdate. It works
    /// like UpdateFields, against RootNode.FixedUpdateables.
    /// </summary>
    private class FixedUpdateFields
    {
        public int _fixedUpdateBucket;
        public bool _fixedUpdatingEnabled = true;
        public List<FixedUpdateCallback>? _preSceneFixedUpdateCallbacksAdded;
        public List<FixedUpdateCallback>? _postSceneFixedUpdateCallbacksAdded;
        /// <summary>
        /// The bucket currently registered in RootNode.FixedUpdateables, or null when the component
        /// is not registered.
        /// </summary>
        public int? _curFixedUpdateBucket;
        public ConcurrentQueue<FixedUpdateCallback>? _preFixedUpdateCallbacks;
        public ConcurrentQueue<FixedUpdateCallback>? _postFixedUpdateCallbacks;
        public SceneFixedUpdateCallback? _onScenePreFixedUpdateCallback;
        public SceneFixedUpdateCallback? _onScenePostFixedUpdateCallback;

        public UntilValueTaskQueue<int>? _fixedUpdateTasks;
        public UntilValueTaskQueue<int>? _afterFixedUpdateTasks;
    }

    /// <summary>
    /// Input state, allocated only when the concrete type overrides Input. It works like
    /// UpdateFields, against RootNode.Inputables.
    /// </summary>
    private class InputFields
    {
        public int _inputBucket;
        public bool _inputingEnabled = true;
        public List<InputCallback>? _preSceneInputCallbacksAdded;
        public List<InputCallback>? _postSceneInputCallbacksAdded;
        /// <summary>
        /// The bucket currently registered in RootNode.Inputables, or null when the component is
        /// not registered.
        /// </summary>
        public int? _curInputBucket;
        public ConcurrentQueue<InputCallback>? _preInputCallbacks;
        public ConcurrentQueue<InputCallback>? _postInputCallbacks;
        public SceneInputCallback? _onScenePreInputCallback;
        public SceneInputCallback? _onScenePostInputCallback;

        public UntilValueTaskQueue<int>? _inputTasks;
        public UntilValueTaskQueue<int>? _afterInputTasks;
    }

    /// <summary>
    /// Records which virtual methods a concrete type overrides, as computed by CreateOverrideInfo.
    /// </summary>
    private class OverrideInfo
    {
        public bool OverridesDraw;
        public bool OverridesUpdate;
        public bool OverridesFixedUpdate;
        public bool OverridesInput;
        public bool OverridesGetRenderBounds;
    }

    /// <summary>
    /// The component's own active flag. The component counts as active only when both this flag and
    /// _nodeIsActive are true.
    /// </summary>
    private bool p_selfActive = true;
    /// <summary>
    /// The Node setter below never writes this field; it only goes through the nodes' Components
    /// collections.
    /// </summary>
    internal SceneNode? _node;
    /// <summary>
    /// Mirrors the node's active state while attached. OnAttached and OnNodeActivated set it, and
    /// OnDetaching and OnNodeDeactivated clear it.
    /// </summary>
    private bool _nodeIsActive;
    private DrawFields? _drawFields;
    private UpdateFields? _updateFields;
    private FixedUpdateFields? _fuFields;
    private InputFields? _inputFields;
    /// <summary>
    /// Holds handlers per SparseEventKey. The accessors below combine subscriptions with delegate +
    /// and take them out with -.
    /// </summary>
    protected SparseEventManager _events;

    #region Event management

    /// <summary>
    /// Raised by InvokeAttaching before OnComponentAttaching runs.
    /// </summary>
    public event EventHandler<NodeEventArgs> Attaching
    {
        add => _events.Add(E_ATTACHING, value, static (cur, h) => cur + h);
        remove => _events.Remove(E_ATTACHING, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Raised by InvokeAttached after both OnComponentAttached and OnAttached have run.
    /// </summary>
    public event EventHandler<NodeEventArgs> Attached
    {
        add => _events.Add(E_ATTACHED, value, static (cur, h) => cur + h);
        remove => _events.Remove(E_ATTACHED, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Raised first in InvokeDetaching, before the component is deactivated.
    /// </summary>
    public event EventHandler<NodeEventArgs> Detaching
    {
        add => _events.Add(E_DETACHING, value, static (cur, h) => cur + h);
        remove => _events.Remove(E_DETACHING, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Raised by InvokeDetached after OnComponentDetached, when the component is already inactive.
    /// </summary>
    public event EventHandler<NodeEventArgs> Detached
    {
        add => _events.Add(E_DETACHED, value, static (cur, h) => cur + h);
        remove => _events.Remove(E_DETACHED, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Raised after OnActivated has registered the component with its root, and after
    /// OnComponentActivated has run.
    /// </summary>
    public event EventHandler<EventArgs> Activated
    {
        add => _events.Add(E_ACTIVATED, value, static (cur, h) => cur + h);
        remove => _events.Remove(E_ACTIVATED, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Raised after OnDeactivated has removed the root registrations, and after
    /// OnComponentDeactivated has run.
    /// </summary>
    public event EventHandler<EventArgs> Deactivated
    {
        add => _events.Add(E_DEACTIVATED, value, static (cur, h) => cur + h);
        remove => _events.Remove(E_DEACTIVATED, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Subscribing throws when the type does not override Draw; unsubscribing makes no such check.
    /// The handlers run after the pre-draw queue has been drained and before Draw itself.
    /// </summary>
    public event EventHandler<DrawEventArgs> BeforeDraw
    {
        add
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to subscribe to the BeforeDraw event of a component that does not override its Draw method.");

            _events.Add(E_BEFORE_DRAW, value, static (cur, h) => cur + h);
        }
        remove => _events.Remove(E_BEFORE_DRAW, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Subject to the same Draw-override check as BeforeDraw. The handlers run after Draw and
    /// before the post-draw queue is drained.
    /// </summary>
    public event EventHandler<DrawEventArgs> AfterDraw
    {
        add
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to subscribe to the AfterDraw event of a component that does not override its Draw method.");

            _events.Add(E_AFTER_DRAW, value, static (cur, h) => cur + h);
        }
        remove => _events.Remove(E_AFTER_DRAW, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Subscribing throws when the type does not override Update. The handlers run after the
    /// pre-update queue has been drained.
    /// </summary>
    public event EventHandler<UpdateEventArgs> BeforeUpdate
    {
        add
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to subscribe to the BeforeUpdate event of a component that does not override its Update method.");

            _events.Add(E_BEFORE_UPDATE, value, static (cur, h) => cur + h);
        }
        remove => _events.Remove(E_BEFORE_UPDATE, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Subject to the same Update-override check. The handlers run after Update and before the
    /// post-update queue is drained.
    /// </summary>
    public event EventHandler<UpdateEventArgs> AfterUpdate
    {
        add
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to subscribe to the AfterUpdate event of a component that does not override its Update method.");

            _events.Add(E_AFTER_UPDATE, value, static (cur, h) => cur + h);
        }
        remove => _events.Remove(E_AFTER_UPDATE, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Subscribing throws when the type does not override FixedUpdate. The handlers run after the
    /// pre-fixed-update queue has been drained.
    /// </summary>
    public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate
    {
        add
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to subscribe to the BeforeFixedUpdate event of a component that does not override its FixedUpdate method.");

            _events.Add(E_BEFORE_FIXED_UPDATE, value, static (cur, h) => cur + h);
        }
        remove => _events.Remove(E_BEFORE_FIXED_UPDATE, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Subject to the same FixedUpdate-override check. The handlers run before the
    /// post-fixed-update queue is drained.
    /// </summary>
    public event EventHandler<FixedUpdateEventArgs> AfterFixedUpdate
    {
        add
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to subscribe to the AfterFixedUpdate event of a component that does not override its FixedUpdate method.");

            _events.Add(E_AFTER_FIXED_UPDATE, value, static (cur, h) => cur + h);
        }
        remove => _events.Remove(E_AFTER_FIXED_UPDATE, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Subscribing throws when the type does not override Input. Unlike the queued input callbacks,
    /// these handlers receive the viewport.
    /// </summary>
    public event EventHandler<InputEventArgs> BeforeInput
    {
        add
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to subscribe to the BeforeInput event of a component that does not override its Input method.");

            _events.Add(E_BEFORE_INPUT, value, static (cur, h) => cur + h);
        }
        remove => _events.Remove(E_BEFORE_INPUT, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Subject to the same Input-override check. The handlers run after Input and before the
    /// post-input queue is drained.
    /// </summary>
    public event EventHandler<InputEventArgs> AfterInput
    {
        add
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to subscribe to the AfterInput event of a component that does not override its Input method.");

            _events.Add(E_AFTER_INPUT, value, static (cur, h) => cur + h);
        }
        remove => _events.Remove(E_AFTER_INPUT, value, static (cur, h) => cur - h);
    }

    /// <summary>
    /// Each key is a distinct object, shared by all instances, that identifies one event slot in
    /// _events.
    /// </summary>
    private static readonly SparseEventKey E_ATTACHING = new();
    private static readonly SparseEventKey E_ATTACHED = new();
    private static readonly SparseEventKey E_DETACHING = new();
    private static readonly SparseEventKey E_DETACHED = new();
    private static readonly SparseEventKey E_ACTIVATED = new();
    private static readonly SparseEventKey E_DEACTIVATED = new();
    private static readonly SparseEventKey E_BEFORE_DRAW = new();
    private static readonly SparseEventKey E_AFTER_DRAW = new();
    private static readonly SparseEventKey E_BEFORE_UPDATE = new();
    private static readonly SparseEventKey E_AFTER_UPDATE = new();
    private static readonly SparseEventKey E_BEFORE_FIXED_UPDATE = new();
    private static readonly SparseEventKey E_AFTER_FIXED_UPDATE = new();
    private static readonly SparseEventKey E_BEFORE_INPUT = new();
    private static readonly SparseEventKey E_AFTER_INPUT = new();

    #endregion Event management

    #region Public accessors

    /// <summary>
    /// True only when both the node and the component are active. The attribute lets callers use
    /// Node, ParentNode and RootNode without null checks after testing this property, which holds
    /// because _nodeIsActive is set only from an attached node.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Node), nameof(_node), nameof(ParentNode), nameof(RootNode))]
    public bool IsActive
    {
        [MemberNotNullWhen(true, nameof(Node), nameof(_node), nameof(ParentNode), nameof(RootNode))]
        get => _nodeIsActive && SelfActive;
    }

    /// <summary>
    /// A change raises Activated or Deactivated only while the node is active. Otherwise the value
    /// is just stored, and it takes effect in OnAttached or OnNodeActivated. Example: with the node
    /// active, changing true to false raises Deactivated; with the node inactive, the same change
    /// raises nothing.
    /// </summary>
    public bool SelfActive
    {
        get => p_selfActive;
        set
        {
            if (value != p_selfActive)
            {
                p_selfActive = value;

                if (_nodeIsActive)
                {
                    if (value)
                        InvokeActivated();
                    else
                        InvokeDeactivated();
                }
            }
        }
    }

    /// <summary>
    /// Setting the same node does nothing. Otherwise the component is removed from the old node's
    /// Components and then added to the new node's. Setting null only removes it.
    /// </summary>
    public SceneNode? Node
    {
        get => _node;
        set
        {
            if (!ReferenceEquals(_node, value))
            {
                _node?.Components.Remove(this);
                value?.Components.Add(this);
            }
        }
    }

    /// <summary>
    /// Null whenever Node is null.
    /// </summary>
    public SceneNode? ParentNode => Node?.Parent;

    /// <summary>
    /// Null whenever Node is null. Registration code reaches the root's collections through this
    /// property.
    /// </summary>
    public SceneRoot? RootNode => Node?.Root;

    #endregion Public accessors

    #region Rendering

    /// <summary>
    /// The getter throws when Draw is not overridden. The setter only stores the value.
    /// </summary>
    protected int RenderBucket
    {
        get
        {
            return (_drawFields ?? throw new InvalidOperationException("Attempting to get the RenderBucket property of a component that does not override its Draw method.")).
                _renderBucket;
        }
        set
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to set the RenderBucket property of a component that does not override its Draw method.");

            _drawFields._renderBucket = value;
        }
    }

    /// <summary>
    /// The range check runs before the equality check. On a render-bounded component a real change
    /// queues a re-bound, so that ReBound moves the BoundedRenderables entry to the new layer. On
    /// an unbounded component the value is only stored.
    /// </summary>
    protected int RenderLayer
    {
        get
        {
            return (_drawFields ?? throw new InvalidOperationException("Attempting to get the RenderLayer property of a component that does not override its Draw method.")).
                _renderLayer;
        }
        set
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to set the RenderLayer property of a component that does not override its Draw method.");
            if (value < 0 || value > 31)
                throw new ArgumentOutOfRangeException(nameof(value), "The specified render layer must be between 0 and 31, inclusive.");

            if (value != _drawFields._renderLayer)
            {
                _drawFields._renderLayer = value;

                if (IsRenderBounded)
                    SetNeedsReBound();
            }
        }
    }

    /// <summary>
    /// The getter returns false when Draw is not overridden. Setting false on such a component is
    /// ignored, and setting true throws.
    /// </summary>
    protected bool RenderingEnabled
    {
        get => _drawFields?._renderingEnabled ?? false;
        set
        {
            if (!OverridesDraw)
            {
                if (value)
                    throw new InvalidOperationException("Attempting to enable rendering of a component that does not override its Draw method.");

                return;
            }

            if (value != _drawFields._renderingEnabled)
            {
                _drawFields._renderingEnabled = value;

                // Bounded components go through ReBound, which removes the entry when rendering is
                // off and adds it back with fresh bounds when it is on. Unbounded components are
                // added to or removed from UnboundedRenderables immediately, but only while
                // active; OnActivated adds them later if rendering is enabled.
                if (IsRenderBounded)
                    SetNeedsReBound();
                else if (IsActive)
                {
                    if (value)
                        RootNode.UnboundedRenderables.Add(this);
                    else
                        RootNode.UnboundedRenderables.Remove(this);
                }
            }
        }
    }

    /// <summary>
    /// True exactly when the constructor allocated _drawFields. The attribute lets the code behind
    /// a true check use _drawFields without a null test.
    /// </summary>
    [MemberNotNullWhen(true, nameof(_drawFields))]
    public bool OverridesDraw
    {
        [MemberNotNullWhen(true, nameof(_drawFields))]
        get => _drawFields is not null;
    }

    /// <summary>
    /// False when Draw is not overridden, and also when GetRenderBounds is not overridden, because
    /// _needsReBound is then -1.
    /// </summary>
    [MemberNotNullWhen(true, nameof(_drawFields))]
    public bool IsRenderBounded
    {
        [MemberNotNullWhen(true, nameof(_drawFields))]
        get => _drawFields is not null and { _needsReBound: >= 0 };
    }

    /// <summary>
    /// The private delegate types are used only by CreateOverrideInfo, which binds them to the
    /// virtual methods to find the class that declares each one.
    /// </summary>
    private delegate void DrawDelegate(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect);

    private delegate Rect? GetRenderBoundsDelegate(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect);

    /// <summary>
    /// The public shape for one-time draw callbacks. It has the same parameters as Draw but no
    /// custom data.
    /// </summary>
    public delegate void DrawCallback(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect);

    #endregion Rendering

    #region Updating

    /// <summary>
    /// The getter throws without an Update override. A real change moves a registered component to
    /// the new bucket through ReAddUpdate.
    /// </summary>
    protected int UpdateBucket
    {
        get
        {
            return (_updateFields ?? throw new InvalidOperationException("Attempting to get the UpdateBucket property of a component that does not override its Update method.")).
                _updateBucket;
        }
        set
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to set the UpdateBucket property of a component that does not override its Update method.");

            if (value != _updateFields._updateBucket)
            {
                _updateFields._updateBucket = value;
                ReAddUpdate();
            }
        }
    }

    /// <summary>
    /// Follows the same non-overriding rules as RenderingEnabled. A change re-runs ReAddUpdate,
    /// which registers the component only when it is both active and enabled.
    /// </summary>
    protected bool UpdatingEnabled
    {
        get => _updateFields?._updatingEnabled ?? false;
        set
        {
            if (!OverridesUpdate)
            {
                if (value)
                    throw new InvalidOperationException("Attempting to enable updating of a component that does not override its Update method.");

                return;
            }

            if (value != _updateFields._updatingEnabled)
            {
                _updateFields._updatingEnabled = value;
                ReAddUpdate();
            }
        }
    }

    /// <summary>
    /// True exactly when the constructor allocated _updateFields.
    /// </summary>
    [MemberNotNullWhen(true, nameof(_updateFields))]
    public bool OverridesUpdate
    {
        [MemberNotNullWhen(true, nameof(_updateFields))]
        get => _updateFields is not null;
    }

    private delegate void UpdateDelegate(SceneRoot root);

    public delegate void UpdateCallback(SceneRoot root);

    #endregion Updating

    #region Fixed updating

    /// <summary>
    /// Works like UpdateBucket, against RootNode.FixedUpdateables, through ReAddFixedUpdate.
    /// </summary>
    protected int FixedUpdateBucket
    {
        get
        {
            return (_fuFields ?? throw new InvalidOperationException("Attempting to get the FixedUpdateBucket property of a component that does not override its FixedUpdate method.")).
                _fixedUpdateBucket;
        }
        set
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to set the FixedUpdateBucket property of a component that does not override its FixedUpdate method.");

            if (value != _fuFields._fixedUpdateBucket)
            {
                _fuFields._fixedUpdateBucket = value;
                ReAddFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Works like UpdatingEnabled: the getter returns false without an override, and a change
    /// re-runs ReAddFixedUpdate.
    /// </summary>
    protected bool FixedUpdatingEnabled
    {
        get => _fuFields?._fixedUpdatingEnabled ?? false;
        set
        {
            if (!OverridesFixedUpdate)
            {
                if (value)
                    throw new InvalidOperationException("Attempting to enable fixed updating of a component that does not override its FixedUpdate method.");

                return;
            }

            if (value != _fuFields._fixedUpdatingEnabled)
            {
                _fuFields._fixedUpdatingEnabled = value;
                ReAddFixedUpdate();
            }
        }
    }

    /// <summary>
    /// True exactly when the constructor allocated _fuFields.
    /// </summary>
    [MemberNotNullWhen(true, nameof(_fuFields))]
    public bool OverridesFixedUpdate
    {
        [MemberNotNullWhen(true, nameof(_fuFields))]
        get => _fuFields is not null;
    }

    private delegate void FixedUpdateDelegate(FixedUpdater fixedUpdater, SceneRoot root);

    public delegate void FixedUpdateCallback(FixedUpdater fixedUpdater, SceneRoot root);

    #endregion Fixed updating

    #region Inputing

    /// <summary>
    /// Works like UpdateBucket, against RootNode.Inputables, through ReAddInput.
    /// </summary>
    protected int InputBucket
    {
        get
        {
            return (_inputFields ?? throw new InvalidOperationException("Attempting to get the InputBucket property of a component that does not override its Input method.")).
                _inputBucket;
        }
        set
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to set the InputBucket property of a component that does not override its Input method.");

            if (value != _inputFields._inputBucket)
            {
                _inputFields._inputBucket = value;
                ReAddInput();
            }
        }
    }

    /// <summary>
    /// Works like UpdatingEnabled: the getter returns false without an override, and a change
    /// re-runs ReAddInput.
    /// </summary>
    protected bool InputingEnabled
    {
        get => _inputFields?._inputingEnabled ?? false;
        set
        {
            if (!OverridesInput)
            {
                if (value)
                    throw new InvalidOperationException("Attempting to enable inputing of a component that does not override its Input method.");

                return;
            }

            if (value != _inputFields._inputingEnabled)
            {
                _inputFields._inputingEnabled = value;
                ReAddInput();

            }
        }
    }

    /// <summary>
    /// True exactly when the constructor allocated _inputFields.
    /// </summary>
    [MemberNotNullWhen(true, nameof(_inputFields))]
    public bool OverridesInput
    {
        [MemberNotNullWhen(true, nameof(_inputFields))]
        get => _inputFields is not null;
    }

    /// <summary>
    /// InputDelegate matches Input, viewport included, so that override detection binds to it. The
    /// public InputCallback leaves the viewport out, so one-time input callbacks receive only the
    /// world mouse location and the root.
    /// </summary>
    private delegate void InputDelegate(Vector2 mouseWorldLoc, SceneViewport viewport, SceneRoot root);

    public delegate void InputCallback(Vector2 worldMouseLoc, SceneRoot root);

    #endregion Inputing

    /// <summary>
    /// Looks up the per-type override cache and then allocates a field bag for each overridden
    /// method. A type that overrides nothing keeps all four bags null, so every capability member
    /// either throws or reports false.
    /// </summary>
    protected SceneComponent()
    {
        // This runs in the base constructor, before any derived constructor. CreateOverrideInfo
        // only builds delegates and reads their declaring types, so it does not depend on derived
        // state.
        OverrideInfo info = GetOverrideInfo();

        if (info.OverridesDraw)
            _drawFields = new(info.OverridesGetRenderBounds);

        if (info.OverridesUpdate)
            _updateFields = new();

        if (info.OverridesFixedUpdate)
            _fuFields = new();

        if (info.OverridesInput)
            _inputFields = new();
    }

    /// <summary>
    /// Memoized deep clone. The clones map pairs originals with their copies for the whole cloning
    /// operation, so a component reached through several references is copied only once.
    /// </summary>
    public SceneComponent Clone(IDictionary<object, object> clones)
    {
        // A null map throws ArgumentNullException before anything is looked up or cloned.
        ArgumentNullException.ThrowIfNull(clones, nameof(clones));

        // This component was already cloned in this operation, for example through a second
        // reference to it, so that copy is returned.
        if (clones.TryGetValue(this, out object? res))
            return (SceneComponent)res;

        SceneComponent cloned = GetClone(clones);

        // A GetClone whose references lead back here has already registered a copy, on re-entry or
        // by itself before cloning them. That copy is kept, so every reference shares it.
        if (clones.TryGetValue(this, out res))
            cloned = (SceneComponent)res;

        // These copies run after GetClone, so they overwrite whatever GetClone set for activity,
        // buckets and enabled flags. The copy must override the same methods as this component, or
        // the bucket setters throw.
        cloned.SelfActive = SelfActive;

        if (OverridesUpdate)
        {
            cloned.UpdateBucket = UpdateBucket;
            cloned.UpdatingEnabled = UpdatingEnabled;
        }

        if (OverridesFixedUpdate)
        {
            cloned.FixedUpdateBucket = FixedUpdateBucket;
            cloned.FixedUpdatingEnabled = FixedUpdatingEnabled;
        }

        if (OverridesDraw)
        {
            cloned.RenderBucket = RenderBucket;
            // RenderLayer is set before RenderingEnabled. On a render-bounded copy under a root,
            // both setters can ask for a re-bound, and the compare-exchange in SetNeedsReBound
            // keeps that to a single queued ReBound.
            cloned.RenderLayer = RenderLayer;
            cloned.RenderingEnabled = RenderingEnabled;
        }

        if (OverridesInput)
        {
            cloned.InputBucket = InputBucket;
            cloned.InputingEnabled = InputingEnabled;
        }

        // Registers the result, which is the same copy found after GetClone when GetClone
        // registered one itself.
        clones[this] = cloned;

        return cloned;
    }

    #region Until-time

    /// <summary>
    /// Each Until method throws without the matching override, creates its counter queue on first
    /// use, and asks UntilDelta(count) for a task based on that counter. The wrapper methods
    /// increment each counter once per pass, and only when the queue exists.
    /// </summary>
    public Task UntilInput(int count = 1)
    {
        if (!OverridesInput)
            throw new InvalidOperationException("Attempting to get an UntilInput task for a SceneComponent that doesn't override its Input method.");

        LazyInitializer.EnsureInitialized(ref _inputFields._inputTasks);
        return _inputFields._inputTasks.UntilDelta(count);
    }

    /// <summary>
    /// The after-input counter is incremented after Input returns, whereas the input counter is
    /// incremented before Input runs.
    /// </summary>
    public Task UntilAfterInput(int count = 1)
    {
        if (!OverridesInput)
            throw new InvalidOperationException("Attempting to get an UntilAfterInput task for a SceneComponent that doesn't override its Input method.");

        LazyInitializer.EnsureInitialized(ref _inputFields._afterInputTasks);
        return _inputFields._afterInputTasks.UntilDelta(count);
    }

    /// <summary>
    /// The draw counter is incremented after BeforeDraw and before Draw, and the after-draw counter
    /// after Draw and before AfterDraw.
    /// </summary>
    public Task UntilDraw(int count = 1)
    {
        if (!OverridesDraw)
            throw new InvalidOperationException("Attempting to get an UntilDraw task for a SceneComponent that doesn't override its Draw method.");

        LazyInitializer.EnsureInitialized(ref _drawFields._drawTasks);
        return _drawFields._drawTasks.UntilDelta(count);
    }

    public Task UntilAfterDraw(int count = 1)
    {
        if (!OverridesDraw)
            throw new InvalidOperationException("Attempting to get an UntilAfterDraw task for a SceneComponent that doesn't override its Draw method.");

        LazyInitializer.EnsureInitialized(ref _drawFields._afterDrawTasks);
        return _drawFields._afterDrawTasks.UntilDelta(count);
    }

    /// <summary>
    /// The update counter moves just before Update runs, and the after-update counter just after
    /// it.
    /// </summary>
    public Task UntilUpdate(int count = 1)
    {
        if (!OverridesUpdate)
            throw new InvalidOperationException("Attempting to get an UntilUpdate task for a SceneComponent that doesn't override its Update method.");

        LazyInitializer.EnsureInitialized(ref _updateFields._updateTasks);
        return _updateFields._updateTasks.UntilDelta(count);
    }

    public Task UntilAfterUpdate(int count = 1)
    {
        if (!OverridesUpdate)
            throw new InvalidOperationException("Attempting to get an UntilAfterUpdate task for a SceneComponent that doesn't override its Update method.");

        LazyInitializer.EnsureInitialized(ref _updateFields._afterUpdateTasks);
        return _updateFields._afterUpdateTasks.UntilDelta(count);
    }

    /// <summary>
    /// The fixed-update counters are incremented by the FixedUpdate wrapper in the same positions
    /// as the update counters.
    /// </summary>
    public Task UntilFixedUpdate(int count = 1)
    {
        if (!OverridesFixedUpdate)
            throw new InvalidOperationException("Attempting to get an UntilFixedUpdate task for a SceneComponent that doesn't override its FixedUpdate method.");

        LazyInitializer.EnsureInitialized(ref _fuFields._fixedUpdateTasks);
        return _fuFields._fixedUpdateTasks.UntilDelta(count);
    }

    public Task UntilAfterFixedUpdate(int count = 1)
    {
        if (!OverridesFixedUpdate)
            throw new InvalidOperationException("Attempting to get an UntilAfterFixedUpdate task for a SceneComponent that doesn't override its FixedUpdate method.");

        LazyInitializer.EnsureInitialized(ref _fuFields._afterFixedUpdateTasks);
        return _fuFields._afterFixedUpdateTasks.UntilDelta(count);
    }

    #endregion Until-time

    #region IRenderableSceneObject implementation

    /// <summary>
    /// Exposes the protected RenderBucket to the scene, so it throws in the same way when Draw is
    /// not overridden.
    /// </summary>
    int IRenderableSceneObject.RenderBucket => RenderBucket;

    /// <summary>
    /// Exposes the protected RenderLayer, which is always in 0..31.
    /// </summary>
    int IRenderableSceneObject.RenderLayer => RenderLayer;

    /// <summary>
    /// Each pass runs in this order: drain the queued pre-draw callbacks, raise BeforeDraw, bump
    /// the draw counter, call Draw, bump the after-draw counter, raise AfterDraw, drain the
    /// post-draw callbacks. Without draw fields it calls Draw directly.
    /// </summary>
    void IRenderableSceneObject.Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
    {
        if (_drawFields is { })
        {
            // The loop dequeues until the queue is empty, so a callback enqueued by another
            // callback during the drain also runs in this same pass.
            if (_drawFields._preDrawCallbacks is { })
                while (_drawFields._preDrawCallbacks.TryDequeue(out DrawCallback? callback))
                    callback(viewport, camera, root, viewRect);

            _events.Get<EventHandler<DrawEventArgs>>(E_BEFORE_DRAW)?.Invoke(this, new(viewport, camera, root, viewRect));
            if (_drawFields._drawTasks is { })
                _drawFields._drawTasks.Value++;

            Draw(viewport, camera, root, viewRect);

            if (_drawFields._afterDrawTasks is { })
                _drawFields._afterDrawTasks.Value++;

            _events.Get<EventHandler<DrawEventArgs>>(E_AFTER_DRAW)?.Invoke(this, new(viewport, camera, root, viewRect));


            if (_drawFields._postDrawCallbacks is { })
                while (_drawFields._postDrawCallbacks.TryDequeue(out DrawCallback? callback))
                    callback(viewport, camera, root, viewRect);
        }
        else
            Draw(viewport, camera, root, viewRect);
    }

    /// <summary>
    /// Follows the same order as the Draw wrapper, with the update queues, events and counters.
    /// </summary>
    void IUpdateableSceneObject.Update(SceneRoot root)
    {
        if (_updateFields is not null)
        {
            if (_updateFields._preUpdateCallbacks is not null)
                while (_updateFields._preUpdateCallbacks.TryDequeue(out UpdateCallback? callback))
                    callback(root);

            _events.Get<EventHandler<UpdateEventArgs>>(E_BEFORE_UPDATE)?.Invoke(this, new(root));
            if (_updateFields._updateTasks is not null)
                _updateFields._updateTasks.Value++;

            Update(root);

            if (_updateFields._afterUpdateTasks is not null)
                _updateFields._afterUpdateTasks.Value++;

            _events.Get<EventHandler<UpdateEventArgs>>(E_AFTER_UPDATE)?.Invoke(this, new(root));

            if (_updateFields._postUpdateCallbacks is not null)
                while (_updateFields._postUpdateCallbacks.TryDequeue(out UpdateCallback? callback))
                    callback(root);
        }
        else
            Update(root);
    }

    /// <summary>
    /// Follows the same order as the Draw wrapper. Both the callbacks and FixedUpdate receive the
    /// same FixedUpdater.
    /// </summary>
    void IFixedUpdateableSceneObject.FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
    {
        if (_fuFields is not null)
        {
            if (_fuFields._preFixedUpdateCallbacks is not null)
                while (_fuFields._preFixedUpdateCallbacks.TryDequeue(out FixedUpdateCallback? callback))
                    callback(fixedUpdater, root);

            _events.Get<EventHandler<FixedUpdateEventArgs>>(E_BEFORE_FIXED_UPDATE)?.Invoke(this, new(fixedUpdater, root));
            if (_fuFields._fixedUpdateTasks is not null)
                _fuFields._fixedUpdateTasks.Value++;

            FixedUpdate(fixedUpdater, root);

            if (_fuFields._afterFixedUpdateTasks is not null)
                _fuFields._afterFixedUpdateTasks.Value++;

            _events.Get<EventHandler<FixedUpdateEventArgs>>(E_AFTER_FIXED_UPDATE)?.Invoke(this, new(fixedUpdater, root));

            if (_fuFields._postFixedUpdateCallbacks is not null)
                while (_fuFields._postFixedUpdateCallbacks.TryDequeue(out FixedUpdateCallback? callback))
                    callback(fixedUpdater, root);
        }
        else
            FixedUpdate(fixedUpdater, root);
    }

    /// <summary>
    /// Follows the same order as the Draw wrapper. The queued input callbacks receive no viewport,
    /// but the events and Input do.
    /// </summary>
    void IInputableSceneObject.Input(Vector2 worldMouseLoc, SceneViewport viewport, SceneRoot root)
    {
        if (_inputFields is not null)
        {
            if (_inputFields._preInputCallbacks is not null)
                while (_inputFields._preInputCallbacks.TryDequeue(out InputCallback? callback))
                    callback(worldMouseLoc, root);

            _events.Get<EventHandler<InputEventArgs>>(E_BEFORE_INPUT)?.Invoke(this, new(worldMouseLoc, viewport, root));
            if (_inputFields._inputTasks is not null)
                _inputFields._inputTasks.Value++;

            Input(worldMouseLoc, viewport, root);

            if (_inputFields._afterInputTasks is not null)
                _inputFields._afterInputTasks.Value++;

            _events.Get<EventHandler<InputEventArgs>>(E_AFTER_INPUT)?.Invoke(this, new(worldMouseLoc, viewport, root));

            if (_inputFields._postInputCallbacks is not null)
                while (_inputFields._postInputCallbacks.TryDequeue(out InputCallback? callback))
                    callback(worldMouseLoc, root);
        }
        else
            Input(worldMouseLoc, viewport, root);
    }

    #endregion IRenderableSceneObject implementation

    #region Overridable methods

    /// <summary>
    /// The base versions throw. CreateOverrideInfo compares against them, so a type becomes
    /// drawable, updatable and so on only by overriding these methods.
    /// </summary>
    protected virtual void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
    {
        throw new InvalidOperationException("The Draw method has not been overridden in the derived class.");
    }

    protected virtual void Update(SceneRoot root)
    {
        throw new InvalidOperationException("The Update method has not been overridden in the derived class.");
    }

    protected virtual void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
    {
        throw new InvalidOperationException("The FixedUpdate method has not been overridden in the derived class.");
    }

    protected virtual void Input(Vector2 worldMouseLoc, SceneViewport viewport, SceneRoot root)
    {
        throw new InvalidOperationException("The Input method has not been overridden in the derived class.");
    }

    #endregion Overridable methods

    #region Callback creation

    /// <summary>
    /// Registration happens in two stages. The callback is first recorded in this component's
    /// pending list, then registered with the current root, if there is one. It runs at most once
    /// per list entry, the first time the root's pre-draw stage fires while the component is active
    /// under that same root. Example: a callback added while detached stays in the list until
    /// OnActivated registers it with the new root.
    /// </summary>
    protected void AddOneTimePreSceneDrawCallback(DrawCallback callback)
    {
        if (!OverridesDraw)
            throw new InvalidOperationException("Attempting to add a one-time pre-scene-draw callback to a component that does not override its Draw method.");

        LazyInitializer.EnsureInitialized(ref _drawFields._preSceneDrawCallbacksAdded);
        lock (_drawFields._preSceneDrawCallbacksAdded) _drawFields._preSceneDrawCallbacksAdded.Add(callback);
        AddOneTimePreSceneDrawCallbackToRoot(callback);
    }

    /// <summary>
    /// Reuses the one cached delegate for this component and passes the user callback as custom
    /// data. With no root, the list entry waits for OnActivated.
    /// </summary>
    private void AddOneTimePreSceneDrawCallbackToRoot(DrawCallback callback)
    {
        EnsureInitialized(ref _drawFields._onScenePreDrawCallback, this, static self => new(self.OnScenePreDrawCallback));
        RootNode?.AddOneTimePreDrawCallback(_drawFields._onScenePreDrawCallback, callback);
    }

    /// <summary>
    /// Does nothing when fired by a root the component has left, or while the component is
    /// inactive, and in those cases the entry stays pending for a later activation.
    /// </summary>
    private void OnScenePreDrawCallback(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect, object? customData)
    {
        DrawCallback callback = (DrawCallback)customData;

        if (ReferenceEquals(root, RootNode) && IsActive)
        {
            // Removing the entry under the lock before invoking the callback decides the single
            // run. Remove returns false for any stale root registration whose entry has already
            // run.
            lock (_drawFields._preSceneDrawCallbacksAdded)
                if (_drawFields._preSceneDrawCallbacksAdded.Remove(callback))
                    callback(viewport, camera, root, viewRect);
        }
    }

    /// <summary>
    /// Uses the same two-stage scheme as the pre-scene draw callbacks, but tied to the root's
    /// post-draw stage.
    /// </summary>
    protected void AddOneTimePostSceneDrawCallback(DrawCallback callback)
    {
        if (!OverridesDraw)
            throw new InvalidOperationException("Attempting to add a one-time post-scene-draw callback to a component that does not override its Draw method.");

        LazyInitializer.EnsureInitialized(ref _drawFields._postSceneDrawCallbacksAdded);
        lock (_drawFields._postSceneDrawCallbacksAdded) _drawFields._postSceneDrawCallbacksAdded.Add(callback);
        AddOneTimePostSceneDrawCallbackToRoot(callback);
    }

    /// <summary>
    /// Caches OnScenePostDrawCallback once per component. A missing root leaves only the list
    /// entry.
    /// </summary>
    private void AddOneTimePostSceneDrawCallbackToRoot(DrawCallback callback)
    {
        EnsureInitialized(ref _drawFields._onScenePostDrawCallback, this, static self => new(self.OnScenePostDrawCallback));
        RootNode?.AddOneTimePostDrawCallback(_drawFields._onScenePostDrawCallback, callback);
    }

    /// <summary>
    /// Runs the callback only under the current root while active, and only if its entry is still
    /// pending.
    /// </summary>
    private void OnScenePostDrawCallback(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect, object? customData)
    {
        DrawCallback callback = (DrawCallback)customData;

        if (ReferenceEquals(root, RootNode) && IsActive)
        {
            lock (_drawFields._postSceneDrawCallbacksAdded)
                if (_drawFields._postSceneDrawCallbacksAdded.Remove(callback))
                    callback(viewport, camera, root, viewRect);
        }
    }

    /// <summary>
    /// Uses the same two-stage scheme, tied to the root's pre-update stage. The callback runs once,
    /// the first time it fires while the component is active under the current root.
    /// </summary>
    protected void AddOneTimePreSceneUpdateCallback(UpdateCallback callback)
    {
        if (!OverridesUpdate)
            throw new InvalidOperationException("Attempting to add a one-time pre-scene-update callback to a component that does not override its Update method.");

        LazyInitializer.EnsureInitialized(ref _updateFields._preSceneUpdateCallbacksAdded);
        lock (_updateFields._preSceneUpdateCallbacksAdded) _updateFields._preSceneUpdateCallbacksAdded.Add(callback);
        AddOneTimePreSceneUpdateCallbackToRoot(callback);
    }

    /// <summary>
    /// Registers the cached OnScenePreUpdateCallback with the user callback as custom data. With no
    /// root, only the list entry remains.
    /// </summary>
    private void AddOneTimePreSceneUpdateCallbackToRoot(UpdateCallback callback)
    {
        EnsureInitialized(ref _updateFields._onScenePreUpdateCallback, this, static self => new(self.OnScenePreUpdateCallback));
        RootNode?.AddOneTimePreUpdateCallback(_updateFields._onScenePreUpdateCallback, callback);
    }

    /// <summary>
    /// Skips foreign roots and inactive states, and consumes the entry before running the callback.
    /// </summary>
    private void OnScenePreUpdateCallback(SceneRoot root, object? customData)
    {
        UpdateCallback callback = (UpdateCallback)customData;

        if (ReferenceEquals(root, RootNode) && IsActive)
        {
            lock (_updateFields._preSceneUpdateCallbacksAdded)
                if (_updateFields._preSceneUpdateCallbacksAdded.Remove(callback))
                    callback(root);
        }
    }

    /// <summary>
    /// Uses the same two-stage scheme, tied to the root's post-update stage.
    /// </summary>
    protected void AddOneTimePostSceneUpdateCallback(UpdateCallback callback)
    {
        if (!OverridesUpdate)
            throw new InvalidOperationException("Attempting to add a one-time post-scene-update callback to a component that does not override its Update method.");

        LazyInitializer.EnsureInitialized(ref _updateFields._postSceneUpdateCallbacksAdded);
        lock (_updateFields._postSceneUpdateCallbacksAdded) _updateFields._postSceneUpdateCallbacksAdded.Add(callback);
        AddOneTimePostSceneUpdateCallbackToRoot(callback);
    }

    private void AddOneTimePostSceneUpdateCallbackToRoot(UpdateCallback callback)
    {
        EnsureInitialized(ref _updateFields._onScenePostUpdateCallback, this, static self => new(self.OnScenePostUpdateCallback));
        RootNode?.AddOneTimePostUpdateCallback(_updateFields._onScenePostUpdateCallback, callback);
    }

    /// <summary>
    /// Runs the callback only under the current root while active, and only if its entry is still
    /// pending.
    /// </summary>
    private void OnScenePostUpdateCallback(SceneRoot root, object? customData)
    {
        UpdateCallback callback = (UpdateCallback)customData;

        if (ReferenceEquals(root, RootNode) && IsActive)
        {
            lock (_updateFields._postSceneUpdateCallbacksAdded)
                if (_updateFields._postSceneUpdateCallbacksAdded.Remove(callback))
                    callback(root);
        }
    }

    /// <summary>
    /// Uses the same two-stage scheme, tied to the root's pre-fixed-update stage. The callback also
    /// receives the FixedUpdater the root passes in.
    /// </summary>
    protected void AddOneTimePreSceneFixedUpdateCallback(FixedUpdateCallback callback)
    {
        if (!OverridesFixedUpdate)
            throw new InvalidOperationException("Attempting to add a one-time pre-scene-fixed-update callback to a component that does not override its FixedUpdate method.");

        LazyInitializer.EnsureInitialized(ref _fuFields._preSceneFixedUpdateCallbacksAdded);
        lock (_fuFields._preSceneFixedUpdateCallbacksAdded) _fuFields._preSceneFixedUpdateCallbacksAdded.Add(callback);
        AddOneTimePreSceneFixedUpdateCallbackToRoot(callback);
    }

    private void AddOneTimePreSceneFixedUpdateCallbackToRoot(FixedUpdateCallback callback)
    {
        EnsureInitialized(ref _fuFields._onScenePreFixedUpdateCallback, this, static self => new(self.OnScenePreFixedUpdateCallback));
        RootNode?.AddOneTimePreFixedUpdateCallback(_fuFields._onScenePreFixedUpdateCallback, callback);
    }

    /// <summary>
    /// Skips foreign roots and inactive states, and consumes the entry before running the callback.
    /// </summary>
    private void OnScenePreFixedUpdateCallback(FixedUpdater fixedUpdater, SceneRoot root, object? customData)
    {
        FixedUpdateCallback callback = (FixedUpdateCallback)customData;

        if (ReferenceEquals(root, RootNode) && IsActive)
        {
            lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                if (_fuFields._preSceneFixedUpdateCallbacksAdded.Remove(callback))
                    callback(fixedUpdater, root);
        }
    }

    /// <summary>
    /// Uses the same two-stage scheme, tied to the root's post-fixed-update stage.
    /// </summary>
    protected void AddOneTimePostSceneFixedUpdateCallback(FixedUpdateCallback callback)
    {
        if (!OverridesFixedUpdate)
            throw new InvalidOperationException("Attempting to add a one-time post-scene-fixed-update callback to a component that does not override its FixedUpdate method.");

        LazyInitializer.EnsureInitialized(ref _fuFields._postSceneFixedUpdateCallbacksAdded);
        lock (_fuFields._postSceneFixedUpdateCallbacksAdded) _fuFields._postSceneFixedUpdateCallbacksAdded.Add(callback);
        AddOneTimePostSceneFixedUpdateCallbackToRoot(callback);
    }

    private void AddOneTimePostSceneFixedUpdateCallbackToRoot(FixedUpdateCallback callback)
    {
        EnsureInitialized(ref _fuFields._onScenePostFixedUpdateCallback, this, static self => new(self.OnScenePostFixedUpdateCallback));
        RootNode?.AddOneTimePostFixedUpdateCallback(_fuFields._onScenePostFixedUpdateCallback, callback);
    }

    private void OnScenePostFixedUpdateCallback(FixedUpdater fixedUpdater, SceneRoot root, object? customData)
    {
        FixedUpdateCallback callback = (FixedUpdateCallback)customData;

        if (ReferenceEquals(root, RootNode) && IsActive)
        {
            lock (_fuFields._postSceneFixedUpdateCallbacksAdded)
                if (_fuFields._postSceneFixedUpdateCallbacksAdded.Remove(callback))
                    callback(fixedUpdater, root);
        }
    }

    /// <summary>
    /// Uses the same two-stage scheme, tied to the root's pre-input stage. The callback receives
    /// the world mouse location and the root.
    /// </summary>
    protected void AddOneTimePreSceneInputCallback(InputCallback callback)
    {
        if (!OverridesInput)
            throw new InvalidOperationException("Attempting to add a one-time pre-scene-input callback to a component that does not override its Input method.");

        LazyInitializer.EnsureInitialized(ref _inputFields._preSceneInputCallbacksAdded);
        lock (_inputFields._preSceneInputCallbacksAdded) _inputFields._preSceneInputCallbacksAdded.Add(callback);
        AddOneTimePreSceneInputCallbackToRoot(callback);
    }

    private void AddOneTimePreSceneInputCallbackToRoot(InputCallback callback)
    {
        EnsureInitialized(ref _inputFields._onScenePreInputCallback, this, static self => new(self.OnScenePreInputCallback));
        RootNode?.AddOneTimePreInputCallback(_inputFields._onScenePreInputCallback, callback);
    }

    /// <summary>
    /// Skips foreign roots and inactive states, and consumes the entry before running the callback.
    /// </summary>
    private void OnScenePreInputCallback(Vector2 worldMouseLoc, SceneRoot root, object? customData)
    {
        InputCallback callback = (InputCallback)customData;

        if (ReferenceEquals(root, RootNode) && IsActive)
        {
            lock (_inputFields._preSceneInputCallbacksAdded)
                if (_inputFields._preSceneInputCallbacksAdded.Remove(callback))
                    callback(worldMouseLoc, root);
        }
    }

    /// <summary>
    /// Uses the same two-stage scheme, tied to the root's post-input stage.
    /// </summary>
    protected void AddOneTimePostSceneInputCallback(InputCallback callback)
    {
        if (!OverridesInput)
            throw new InvalidOperationException("Attempting to add a one-time post-scene-input callback to a component that does not override its Input method.");

        LazyInitializer.EnsureInitialized(ref _inputFields._postSceneInputCallbacksAdded);
        lock (_inputFields._postSceneInputCallbacksAdded) _inputFields._postSceneInputCallbacksAdded.Add(callback);
        AddOneTimePostSceneInputCallbackToRoot(callback);
    }

    private void AddOneTimePostSceneInputCallbackToRoot(InputCallback callback)
    {
        EnsureInitialized(ref _inputFields._onScenePostInputCallback, this, static self => new(self.OnScenePostInputCallback));
        RootNode?.AddOneTimePostInputCallback(_inputFields._onScenePostInputCallback, callback);
    }

    private void OnScenePostInputCallback(Vector2 worldMouseLoc, SceneRoot root, object? customData)
    {
        InputCallback callback = (InputCallback)customData;

        if (ReferenceEquals(root, RootNode) && IsActive)
        {
            lock (_inputFields._postSceneInputCallbacksAdded)
                if (_inputFields._postSceneInputCallbacksAdded.Remove(callback))
                    callback(worldMouseLoc, root);
        }
    }

    /// <summary>
    /// Unlike the pre-scene variant, this callback is queued only on the component and is drained
    /// at the start of its own next Draw pass, with no root registration and no pending list.
    /// </summary>
    protected void AddOneTimePreDrawCallback(DrawCallback callback)
    {
        if (!OverridesDraw)
            throw new InvalidOperationException("Attempting to add a one-time pre-draw callback to a component that does not override its Draw method.");

        LazyInitializer.EnsureInitialized(ref _drawFields._preDrawCallbacks);
        _drawFields._preDrawCallbacks.Enqueue(callback);
    }

    /// <summary>
    /// Drained after AfterDraw on this component's next Draw pass.
    /// </summary>
    protected void AddOneTimePostDrawCallback(DrawCallback callback)
    {
        if (!OverridesDraw)
            throw new InvalidOperationException("Attempting to add a one-time post-draw callback to a component that does not override its Draw method.");

        LazyInitializer.EnsureInitialized(ref _drawFields._postDrawCallbacks);
        _drawFields._postDrawCallbacks.Enqueue(callback);
    }

    /// <summary>
    /// Drained at the start of this component's next Update pass, before BeforeUpdate.
    /// </summary>
    protected void AddOneTimePreUpdateCallback(UpdateCallback callback)
    {
        if (!OverridesUpdate)
            throw new InvalidOperationException("Attempting to add a one-time pre-update callback to a component that does not override its Update method.");

        LazyInitializer.EnsureInitialized(ref _updateFields._preUpdateCallbacks);
        _updateFields._preUpdateCallbacks.Enqueue(callback);
    }

    /// <summary>
    /// Drained at the end of this component's next Update pass, after AfterUpdate.
    /// </summary>
    protected void AddOneTimePostUpdateCallback(UpdateCallback callback)
    {
        if (!OverridesUpdate)
            throw new InvalidOperationException("Attempting to add a one-time post-update callback to a component that does not override its Update method.");

        LazyInitializer.EnsureInitialized(ref _updateFields._postUpdateCallbacks);
        _updateFields._postUpdateCallbacks.Enqueue(callback);
    }

    /// <summary>
    /// Drained at the start of this component's next FixedUpdate pass.
    /// </summary>
    protected void AddOneTimePreFixedUpdateCallback(FixedUpdateCallback callback)
    {
        if (!OverridesFixedUpdate)
            throw new InvalidOperationException("Attempting to add a one-time pre-fixed-update callback to a component that does not override its FixedUpdate method.");

        LazyInitializer.EnsureInitialized(ref _fuFields._preFixedUpdateCallbacks);
        _fuFields._preFixedUpdateCallbacks.Enqueue(callback);
    }

    /// <summary>
    /// Drained at the end of this component's next FixedUpdate pass.
    /// </summary>
    protected void AddOneTimePostFixedUpdateCallback(FixedUpdateCallback callback)
    {
        if (!OverridesFixedUpdate)
            throw new InvalidOperationException("Attempting to add a one-time post-fixed-update callback to a component that does not override its FixedUpdate method.");

        LazyInitializer.EnsureInitialized(ref _fuFields._postFixedUpdateCallbacks);
        _fuFields._postFixedUpdateCallbacks.Enqueue(callback);
    }

    /// <summary>
    /// Drained at the start of this component's next Input pass, without the viewport.
    /// </summary>
    protected void AddOneTimePreInputCallback(InputCallback callback)
    {
        if (!OverridesInput)
            throw new InvalidOperationException("Attempting to add a one-time pre-input callback to a component that does not override its Input method.");

        LazyInitializer.EnsureInitialized(ref _inputFields._preInputCallbacks);
        _inputFields._preInputCallbacks.Enqueue(callback);
    }

    /// <summary>
    /// Drained at the end of this component's next Input pass.
    /// </summary>
    protected void AddOneTimePostInputCallback(InputCallback callback)
    {
        if (!OverridesInput)
            throw new InvalidOperationException("Attempting to add a one-time post-input callback to a component that does not override its Input method.");

        LazyInitializer.EnsureInitialized(ref _inputFields._postInputCallbacks);
        _inputFields._postInputCallbacks.Enqueue(callback);
    }

    #endregion Callback creation

    #region Overridable callbacks

    /// <summary>
    /// An empty hook for derived classes. It runs after the Attaching event and before any
    /// activation change.
    /// </summary>
    protected virtual void OnComponentAttaching(SceneNode node)
    {
    }

    /// <summary>
    /// Runs before OnAttached, so at this point the component has not yet taken on the node's
    /// active state.
    /// </summary>
    protected virtual void OnComponentAttached(SceneNode node)
    {
    }

    /// <summary>
    /// Runs after the Detaching event and before OnDetaching deactivates the component.
    /// </summary>
    protected virtual void OnComponentDetaching(SceneNode node)
    {
    }

    protected virtual void OnComponentDetached(SceneNode node)
    {
    }

    /// <summary>
    /// Runs after OnActivated has registered the component with its root, and before the Activated
    /// event.
    /// </summary>
    protected virtual void OnComponentActivated()
    {
    }

    /// <summary>
    /// Runs after OnDeactivated has removed the registrations, and before the Deactivated event.
    /// </summary>
    protected virtual void OnComponentDeactivated()
    {
    }

    #endregion Overridable callbacks

    /// <summary>
    /// Raises the event first and then calls the hook; no activation change happens here.
    /// </summary>
    internal void InvokeAttaching(SceneNode node)
    {
        _events.Get<EventHandler<NodeEventArgs>>(E_ATTACHING)?.Invoke(this, new(node));
        OnComponentAttaching(node);
    }

    /// <summary>
    /// The component's own attach runs before activation, so it can read the node first (a physics wrapper stores
    /// the node's pose for its body creator); handlers of Attached see IsActive already set.
    /// </summary>
    internal void InvokeAttached(SceneNode node)
    {
        OnComponentAttached(node);
        OnAttached();
        _events.Get<EventHandler<NodeEventArgs>>(E_ATTACHED)?.Invoke(this, new(node));
    }

    /// <summary>
    /// The event and the hook both run while the component is still active, and OnDetaching then
    /// deactivates it. OnDeactivated unregisters through RootNode, so Node must still be set when
    /// this method runs.
    /// </summary>
    internal void InvokeDetaching(SceneNode node)
    {
        _events.Get<EventHandler<NodeEventArgs>>(E_DETACHING)?.Invoke(this, new(node));
        OnComponentDetaching(node);
        OnDetaching();
    }

    /// <summary>
    /// Calls the hook first and then raises the event; by now the component is already inactive.
    /// </summary>
    internal void InvokeDetached(SceneNode node)
    {
        OnComponentDetached(node);
        _events.Get<EventHandler<NodeEventArgs>>(E_DETACHED)?.Invoke(this, new(node));
    }

    /// <summary>
    /// Ignores repeated notifications. Activated fires only if SelfActive is also true, since
    /// otherwise IsActive stays false.
    /// </summary>
    internal void OnNodeActivated()
    {
        if (!_nodeIsActive)
        {
            _nodeIsActive = true;

            if (SelfActive)
                InvokeActivated();
        }
    }

    /// <summary>
    /// Ignores repeated notifications. Deactivated fires only if the component was actually active.
    /// </summary>
    internal void OnNodeDeactivated()
    {
        if (_nodeIsActive)
        {
            _nodeIsActive = false;

            if (SelfActive)
                InvokeDeactivated();
        }
    }

    /// <summary>
    /// Needs Node to be set. It copies the node's current state, so later OnNodeActivated and
    /// OnNodeDeactivated calls start from the right value.
    /// </summary>
    private void OnAttached()
    {
        _nodeIsActive = Node.IsActive;

        if (_nodeIsActive && SelfActive)
            InvokeActivated();
    }

    /// <summary>
    /// Clears node activity while still attached, so that if the component was active, Deactivated
    /// and its unregistration run while the root can still be reached.
    /// </summary>
    private void OnDetaching()
    {
        if (_nodeIsActive)
        {
            _nodeIsActive = false;

            if (SelfActive)
                InvokeDeactivated();
        }
    }

    /// <summary>
    /// Internal registration comes first, so both the override and the event handlers see the
    /// component already in the root's collections.
    /// </summary>
    private void InvokeActivated()
    {
        OnActivated();
        OnComponentActivated();
        _events.Get<EventHandler<EventArgs>>(E_ACTIVATED)?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Internal unregistration comes first, so the override and the handlers see the component
    /// already out of the root's collections.
    /// </summary>
    private void InvokeDeactivated()
    {
        OnDeactivated();
        OnComponentDeactivated();
        _events.Get<EventHandler<EventArgs>>(E_DEACTIVATED)?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs on each transition to active. It first re-registers every still-pending one-time scene
    /// callback with the current root, because registrations made under a former root or while
    /// inactive never fire. It then registers the component for rendering, update, fixed update and
    /// input.
    /// </summary>
    private void OnActivated()
    {
        if (_drawFields?._preSceneDrawCallbacksAdded is { })
            lock (_drawFields._preSceneDrawCallbacksAdded)
                foreach (DrawCallback callback in _drawFields._preSceneDrawCallbacksAdded)
                    AddOneTimePreSceneDrawCallbackToRoot(callback);

        if (_drawFields?._postSceneDrawCallbacksAdded is { })
            lock (_drawFields._postSceneDrawCallbacksAdded)
                foreach (DrawCallback callback in _drawFields._postSceneDrawCallbacksAdded)
                    AddOneTimePostSceneDrawCallbackToRoot(callback);

        if (_updateFields?._preSceneUpdateCallbacksAdded is { })
            lock (_updateFields._preSceneUpdateCallbacksAdded)
                foreach (UpdateCallback callback in _updateFields._preSceneUpdateCallbacksAdded)
                    AddOneTimePreSceneUpdateCallbackToRoot(callback);

        if (_updateFields?._postSceneUpdateCallbacksAdded is { })
            lock (_updateFields._postSceneUpdateCallbacksAdded)
                foreach (UpdateCallback callback in _updateFields._postSceneUpdateCallbacksAdded)
                    AddOneTimePostSceneUpdateCallbackToRoot(callback);

        if (_fuFields?._preSceneFixedUpdateCallbacksAdded is { })
            lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                foreach (FixedUpdateCallback callback in _fuFields._preSceneFixedUpdateCallbacksAdded)
                    AddOneTimePreSceneFixedUpdateCallbackToRoot(callback);

        if (_fuFields?._postSceneFixedUpdateCallbacksAdded is { })
            lock (_fuFields._postSceneFixedUpdateCallbacksAdded)
                foreach (FixedUpdateCallback callback in _fuFields._postSceneFixedUpdateCallbacksAdded)
                    AddOneTimePostSceneFixedUpdateCallbackToRoot(callback);

        if (_inputFields?._preSceneInputCallbacksAdded is { })
            lock (_inputFields._preSceneInputCallbacksAdded)
                foreach (InputCallback callback in _inputFields._preSceneInputCallbacksAdded)
                    AddOneTimePreSceneInputCallbackToRoot(callback);

        if (_inputFields?._postSceneInputCallbacksAdded is { })
            lock (_inputFields._postSceneInputCallbacksAdded)
                foreach (InputCallback callback in _inputFields._postSceneInputCallbacksAdded)
                    AddOneTimePostSceneInputCallbackToRoot(callback);

        // Bounded components queue a re-bound, and ReBound adds them to BoundedRenderables with
        // fresh bounds. Unbounded components go straight into UnboundedRenderables if rendering is
        // enabled.
        if (OverridesDraw)
        {
            if (IsRenderBounded)
                SetNeedsReBound();
            else if (RenderingEnabled)
                RootNode.UnboundedRenderables.Add(this);
        }

        // Each ReAdd method registers under the current bucket only if the matching Enabled flag
        // is set.
        if (OverridesUpdate)
            ReAddUpdate();

        if (OverridesFixedUpdate)
            ReAddFixedUpdate();

        if (OverridesInput)
            ReAddInput();
    }

    /// <summary>
    /// Undoes what OnActivated and ReBound registered. One-time scene callbacks stay in their lists
    /// for the next activation.
    /// </summary>
    private void OnDeactivated()
    {
        if (OverridesDraw)
        {
            if (IsRenderBounded)
            {
                // Resets a queued re-bound. Its callback does not run while the component is
                // inactive, so leaving the flag at 1 would make every later SetNeedsReBound skip
                // queuing. With 0, activation can queue a new re-bound, and a stale queued copy
                // finds 0 and does nothing.
                _drawFields._needsReBound = 0;

                if (_drawFields._curKey is { })
                {
                    // The recorded key is the only handle to the bounded entry, so it is removed
                    // here and then cleared.
                    RootNode.BoundedRenderables.Remove(_drawFields._curKey.Value);
                    _drawFields._curKey = null;
                }
            }
            else if (RootNode is not null && !IsRenderBounded && RenderingEnabled)
                RootNode.UnboundedRenderables.Remove(this);
        }

        if (OverridesUpdate)
        {
            // The recorded bucket is non-null only while the component is registered, so a
            // component that never registered does not touch RootNode.
            if (_updateFields._curUpdateBucket is { })
            {
                RootNode.Updateables.Remove(_updateFields._curUpdateBucket.Value, this);
                _updateFields._curUpdateBucket = null;
            }
        }

        if (OverridesFixedUpdate)
        {
            // Uses the recorded bucket, not FixedUpdateBucket, which may have changed since
            // registration.
            if (_fuFields._curFixedUpdateBucket is { })
            {
                RootNode.FixedUpdateables.Remove(_fuFields._curFixedUpdateBucket.Value, this);
                _fuFields._curFixedUpdateBucket = null;
            }
        }

        if (OverridesInput)
        {
            // Uses the recorded bucket, not InputBucket, which may have changed since
            // registration.
            if (_inputFields._curInputBucket is { })
            {
                RootNode.Inputables.Remove(_inputFields._curInputBucket.Value, this);
                _inputFields._curInputBucket = null;
            }
        }
    }

    /// <summary>
    /// Removes the old registration under the recorded bucket, then re-adds the component under the
    /// current UpdateBucket if it is active and enabled. Example: registered in bucket 0, with
    /// UpdateBucket set to 5, this calls Remove(0) and Add(5) and records 5. If UpdatingEnabled is
    /// set to false instead, it calls Remove(0) and records null. When the component is
    /// unregistered and inactive, RootNode is never touched.
    /// </summary>
    private void ReAddUpdate()
    {
        if (_updateFields._curUpdateBucket is { })
            RootNode.Updateables.Remove(_updateFields._curUpdateBucket.Value, this);

        if (IsActive && UpdatingEnabled)
        {
            _updateFields._curUpdateBucket = UpdateBucket;
            RootNode.Updateables.Add(_updateFields._curUpdateBucket.Value, this);
        }
        else
            _updateFields._curUpdateBucket = null;
    }

    /// <summary>
    /// Works like ReAddUpdate, against RootNode.FixedUpdateables and the fixed-update bucket and
    /// flag.
    /// </summary>
    private void ReAddFixedUpdate()
    {
        if (_fuFields._curFixedUpdateBucket is { })
            RootNode.FixedUpdateables.Remove(_fuFields._curFixedUpdateBucket.Value, this);

        if (IsActive && FixedUpdatingEnabled)
        {
            _fuFields._curFixedUpdateBucket = FixedUpdateBucket;
            RootNode.FixedUpdateables.Add(_fuFields._curFixedUpdateBucket.Value, this);
        }
        else
            _fuFields._curFixedUpdateBucket = null;
    }

    /// <summary>
    /// Works like ReAddUpdate, against RootNode.Inputables and the input bucket and flag.
    /// </summary>
    private void ReAddInput()
    {
        if (_inputFields._curInputBucket is { })
            RootNode.Inputables.Remove(_inputFields._curInputBucket.Value, this);

        if (IsActive && InputingEnabled)
        {
            _inputFields._curInputBucket = InputBucket;
            RootNode.Inputables.Add(_inputFields._curInputBucket.Value, this);
        }
        else
            _inputFields._curInputBucket = null;
    }

    /// <summary>
    /// Queues at most one ReBound at a time: the compare-exchange moves 0 to 1 only once, and later
    /// calls see 1 and return until ReBound resets it. Without a root nothing is queued and the
    /// flag stays at 0, so OnActivated queues a re-bound later.
    /// </summary>
    protected void SetNeedsReBound()
    {
        if (!OverridesDraw)
            throw new InvalidOperationException("Attempting to set needs-re-bound of a component that does not override its Draw method.");
        if (!IsRenderBounded)
            throw new InvalidOperationException("Attempting to set needs-re-bound of a component that does not override its GetRenderBounds method.");

        if (RootNode is not null && Interlocked.CompareExchange(ref _drawFields._needsReBound, 1, 0) == 0)
        {
            // Reuses the cached delegate and sends it through the pending pre-scene draw list, so
            // it is re-registered on reactivation like any other one-time scene callback.
            EnsureInitialized(ref _drawFields._reBoundCallback, this, static self => new(self.ReBound));
            AddOneTimePreSceneDrawCallback(_drawFields._reBoundCallback);
        }
    }

    /// <summary>
    /// Runs in the root's pre-draw stage. It computes bounds only when the component is active with
    /// rendering enabled, otherwise it uses null, and then moves, removes or adds the
    /// BoundedRenderables entry. Example: with an entry present and bounds null because rendering
    /// was disabled, the entry is removed and the key cleared; with no entry and bounds returned,
    /// AddGetKey supplies a new key.
    /// </summary>
    private void ReBound(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
    {
        // After a reactivation the pending list can hold the same delegate twice. Only the first
        // run, which finds the flag at 1, does any work.
        if (_drawFields._needsReBound == 1)
        {
            Rect? viewBounds = IsActive && RenderingEnabled
                ? GetRenderBounds(viewport, camera, root, viewRect)
                : null;

            if (_drawFields._curKey is { })
            {
                if (viewBounds is { })
                    RootNode.BoundedRenderables.Move(_drawFields._curKey.Value, viewBounds.Value, RenderLayer);
                else
                {
                    RootNode.BoundedRenderables.Remove(_drawFields._curKey.Value);
                    _drawFields._curKey = null;
                }
            }
            else if (viewBounds is { })
                _drawFields._curKey = RootNode.BoundedRenderables.AddGetKey(this, viewBounds.Value, RenderLayer);

            // The flag is cleared last, so a SetNeedsReBound call made from inside GetRenderBounds
            // still finds 1 and queues nothing.
            _drawFields._needsReBound = 0;
        }
    }

    /// <summary>
    /// Returning null takes the component out of BoundedRenderables until a later re-bound returns
    /// bounds. Overriding this method also requires overriding Draw, which CreateOverrideInfo
    /// enforces.
    /// </summary>
    protected virtual Rect? GetRenderBounds(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
    {
        throw new InvalidOperationException("The GetRenderBounds method has not been overridden in the derived class.");
    }

    /// <summary>
    /// Subclasses that support cloning create and fill the new instance. They pass clones along
    /// when cloning referenced objects, so shared references stay shared. A reference that can lead
    /// straight back to this component needs the new instance added to clones before it is cloned.
    /// </summary>
    protected virtual SceneComponent GetClone(IDictionary<object, object> clones)
    {
        // Cloning is opt-in: without an override, Clone throws NotSupportedException, naming the
        // concrete type.
        throw new NotSupportedException($"Cloning components of type '{GetType().Name}' is not supported.");
    }

    /// <summary>
    /// The lock covers both lookup and creation, so one thread builds each type's info. If
    /// CreateOverrideInfo throws, nothing is cached, and every later construction of that type
    /// throws again.
    /// </summary>
    private OverrideInfo GetOverrideInfo()
    {
        Type type = GetType();

        lock (s_overrideInfos)
        {
            if (!s_overrideInfos.TryGetValue(type, out OverrideInfo? info))
                s_overrideInfos.Add(type, info = CreateOverrideInfo());
            return info;
        }
    }

    /// <summary>
    /// Binds delegates to the virtual methods on this instance. Binding resolves to the most
    /// derived override, so DeclaringType is SceneComponent only when no class in the chain
    /// overrides the method. A method hidden with new rather than overriding is not seen as an
    /// override.
    /// </summary>
    private OverrideInfo CreateOverrideInfo()
    {
        DrawDelegate drawDelegate = Draw;
        UpdateDelegate updateDelegate = Update;
        FixedUpdateDelegate fixedUpdateDelegate = FixedUpdate;
        InputDelegate inputDelegate = Input;
        GetRenderBoundsDelegate getRenderBoundsDelegate = GetRenderBounds;

        OverrideInfo res = new()
        {
            OverridesDraw = drawDelegate.Method.DeclaringType != typeof(SceneComponent),
            OverridesUpdate = updateDelegate.Method.DeclaringType != typeof(SceneComponent),
            OverridesFixedUpdate = fixedUpdateDelegate.Method.DeclaringType != typeof(SceneComponent),
            OverridesInput = inputDelegate.Method.DeclaringType != typeof(SceneComponent),
            OverridesGetRenderBounds = getRenderBoundsDelegate.Method.DeclaringType != typeof(SceneComponent)
        };

        // GetRenderBounds without Draw is rejected, because the bounds state lives in DrawFields,
        // which exists only for types that override Draw.
        if (res.OverridesGetRenderBounds && !res.OverridesDraw)
            throw new InvalidOperationException($"Scene component type '{GetType().Name}' overrides GetRenderBounds() without overriding Draw().");

        return res;
    }

    /// <summary>
    /// Lazy initialization without a lock that passes the component to a static factory instead of
    /// capturing it in a closure. Racing callers may each run the factory, but only the first
    /// stored value is kept and later readers see that one; the losing value is dropped.
    /// </summary>
    protected static void EnsureInitialized<T>([NotNull] ref T? target, SceneComponent component, Func<SceneComponent, T> valueFactory) where T : class
    {
        if (Volatile.Read(ref target) is null)
        {
            T value = valueFactory(component);
            _ = Interlocked.CompareExchange(ref target, value, null);
        }
    }
}
