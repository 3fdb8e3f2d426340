using System.Collections.Concurrent;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Containers2D;
using Ixmeno.Network;
using Ixmeno.Physics2D.Dynamics;
using Ixmeno.Scene2D.Collision;
using Ixmeno.Timing;

namespace Ixmeno.Scene2D;

/// <summary>
/// The top node of a scene, which runs it. Active components register themselves in its
/// collections. Update advances the clock, runs the fixed steps that are due (each with a physics
/// step) and then the update step; a SceneViewport drives Draw and Input. Each step runs its
/// queued one-time pre-callbacks first and its post-callbacks last; a callback queued while its
/// phase runs waits for the next one.
/// </summary>
public class SceneRoot : SceneNode
{
    private readonly ConcurrentQueue<(SceneDrawCallback Callback, object? Data)> _preDrawCallbacks = new();
    private readonly ConcurrentQueue<(SceneDrawCallback Callback, object? Data)> _postDrawCallbacks = new();
    private readonly ConcurrentQueue<(SceneUpdateCallback Callback, object? Data)> _preUpdateCallbacks = new();
    private readonly ConcurrentQueue<(SceneUpdateCallback Callback, object? Data)> _postUpdateCallbacks = new();
    private readonly ConcurrentQueue<(SceneFixedUpdateCallback Callback, object? Data)> _preFixedUpdateCallbacks = new();
    private readonly ConcurrentQueue<(SceneFixedUpdateCallback Callback, object? Data)> _postFixedUpdateCallbacks = new();
    private readonly ConcurrentQueue<(SceneInputCallback Callback, object? Data)> _preInputCallbacks = new();
    private readonly ConcurrentQueue<(SceneInputCallback Callback, object? Data)> _postInputCallbacks = new();

    /// <summary>
    /// Snapshots reused by the steps, so objects can join or leave while a step runs.
    /// </summary>
    private readonly List<IUpdateableSceneObject> _updatePass = new();
    private readonly List<IFixedUpdateableSceneObject> _fixedUpdatePass = new();
    private readonly List<IInputableSceneObject> _inputPass = new();
    private readonly List<(int Bucket, int Order, IRenderableSceneObject Obj)> _drawPass = new();

    private readonly Action _runFixedStep;

    public SceneRoot(string name = "root")
        : base(name)
    {
        _root = this;
        _runFixedStep = RunFixedStep;
    }

    /// <summary>
    /// The scene's time; its DeltaTime is the time of the current update.
    /// </summary>
    public Clock Clock { get; } = new();

    /// <summary>
    /// Runs the fixed steps at its Interval (1/60 s to start with) of scene time.
    /// </summary>
    public FixedUpdater FixedUpdater { get; } = new((Time)(1 / 60.0));

    public World PhysicsWorld { get; } = new();

    /// <summary>
    /// Renderables drawn whatever the camera sees.
    /// </summary>
    public List<IRenderableSceneObject> UnboundedRenderables { get; } = new();

    /// <summary>
    /// Renderables drawn when their world bounds meet the camera's view.
    /// </summary>
    public GeoTree<IRenderableSceneObject, Rect> BoundedRenderables { get; } = new();

    public SceneBuckets<IUpdateableSceneObject> Updateables { get; } = new();

    public SceneBuckets<IFixedUpdateableSceneObject> FixedUpdateables { get; } = new();

    public SceneBuckets<IInputableSceneObject> Inputables { get; } = new();

    /// <summary>
    /// The world shapes of the active collidees, each on its collision layer.
    /// </summary>
    public GeoTree<SceneCollidee, IBounded2DShape> Collidables { get; } = new();

    /// <summary>
    /// The splitter networked components open their object channels on; null while the scene is
    /// not networked.
    /// </summary>
    public ChannelObjectIDSplitter? NetworkSplitter { get; set; }

    /// <summary>
    /// The ID of this peer's messenger, which tells a networked component whether it owns its
    /// object.
    /// </summary>
    public MessengerID LocalMessengerID { get; set; }

    /// <summary>
    /// A root has no parent, so its own SelfActive decides whether the scene is active.
    /// </summary>
    protected override bool GetInitParentIsActive() => true;

    public void Update(Time dt)
    {
        Clock.Advance(dt);
        FixedUpdater.Advance(Clock.DeltaTime, _runFixedStep);

        for (int n = _preUpdateCallbacks.Count; n > 0 && _preUpdateCallbacks.TryDequeue(out var entry); n--)
            entry.Callback(this, entry.Data);

        Updateables.CopyTo(_updatePass);
        try
        {
            foreach (IUpdateableSceneObject obj in _updatePass)
                if (Updateables.Contains(obj))
                    obj.Update(this);
        }
        finally
        {
            _updatePass.Clear();
        }

        for (int n = _postUpdateCallbacks.Count; n > 0 && _postUpdateCallbacks.TryDequeue(out var entry); n--)
            entry.Callback(this, entry.Data);
    }

    /// <summary>
    /// The physics step comes before the fixed updates, so components see the bodies where this
    /// step left them.
    /// </summary>
    private void RunFixedStep()
    {
        for (int n = _preFixedUpdateCallbacks.Count; n > 0 && _preFixedUpdateCallbacks.TryDequeue(out var entry); n--)
            entry.Callback(FixedUpdater, this, entry.Data);

        PhysicsWorld.Step((float)FixedUpdater.Interval);

        FixedUpdateables.CopyTo(_fixedUpdatePass);
        try
        {
            foreach (IFixedUpdateableSceneObject obj in _fixedUpdatePass)
                if (FixedUpdateables.Contains(obj))
                    obj.FixedUpdate(FixedUpdater, this);
        }
        finally
        {
            _fixedUpdatePass.Clear();
        }

        for (int n = _postFixedUpdateCallbacks.Count; n > 0 && _postFixedUpdateCallbacks.TryDequeue(out var entry); n--)
            entry.Callback(FixedUpdater, this, entry.Data);
    }

    /// <summary>
    /// Draws the unbounded renderables and the bounded ones in the camera's view, in ascending
    /// RenderBucket order; within a bucket the unbounded ones come first.
    /// </summary>
    public void Draw(SceneViewport viewport, SceneCamera camera)
    {
        RotRect viewRect = camera.ViewRect;

        for (int n = _preDrawCallbacks.Count; n > 0 && _preDrawCallbacks.TryDequeue(out var entry); n--)
            entry.Callback(viewport, camera, this, viewRect, entry.Data);

        foreach (IRenderableSceneObject obj in UnboundedRenderables)
            _drawPass.Add((obj.RenderBucket, _drawPass.Count, obj));
        foreach (var geo in BoundedRenderables.FindIntersectsWith(viewRect))
            _drawPass.Add((geo.Object.RenderBucket, _drawPass.Count, geo.Object));
        _drawPass.Sort(static (a, b) => a.Bucket != b.Bucket ? a.Bucket.CompareTo(b.Bucket) : a.Order.CompareTo(b.Order));
        try
        {
            foreach (var item in _drawPass)
                item.Obj.Draw(viewport, camera, this, viewRect);
        }
        finally
        {
            _drawPass.Clear();
        }

        for (int n = _postDrawCallbacks.Count; n > 0 && _postDrawCallbacks.TryDequeue(out var entry); n--)
            entry.Callback(viewport, camera, this, viewRect, entry.Data);
    }

    public void Input(Vector2 worldMouseLoc, SceneViewport viewport)
    {
        for (int n = _preInputCallbacks.Count; n > 0 && _preInputCallbacks.TryDequeue(out var entry); n--)
            entry.Callback(worldMouseLoc, this, entry.Data);

        Inputables.CopyTo(_inputPass);
        try
        {
            foreach (IInputableSceneObject obj in _inputPass)
                if (Inputables.Contains(obj))
                    obj.Input(worldMouseLoc, viewport, this);
        }
        finally
        {
            _inputPass.Clear();
        }

        for (int n = _postInputCallbacks.Count; n > 0 && _postInputCallbacks.TryDequeue(out var entry); n--)
            entry.Callback(worldMouseLoc, this, entry.Data);
    }

    public void AddOneTimePreDrawCallback(SceneDrawCallback callback, object? customData) => _preDrawCallbacks.Enqueue((callback, customData));

    public void AddOneTimePostDrawCallback(SceneDrawCallback callback, object? customData) => _postDrawCallbacks.Enqueue((callback, customData));

    public void AddOneTimePreUpdateCallback(SceneUpdateCallback callback, object? customData) => _preUpdateCallbacks.Enqueue((callback, customData));

    public void AddOneTimePostUpdateCallback(SceneUpdateCallback callback, object? customData) => _postUpdateCallbacks.Enqueue((callback, customData));

    public void AddOneTimePreFixedUpdateCallback(SceneFixedUpdateCallback callback, object? customData) => _preFixedUpdateCallbacks.Enqueue((callback, customData));

    public void AddOneTimePostFixedUpdateCallback(SceneFixedUpdateCallback callback, object? customData) => _postFixedUpdateCallbacks.Enqueue((callback, customData));

    public void AddOneTimePreInputCallback(SceneInputCallback callback, object? customData) => _preInputCallbacks.Enqueue((callback, customData));

    public void AddOneTimePostInputCallback(SceneInputCallback callback, object? customData) => _postInputCallbacks.Enqueue((callback, customData));
}
