using Ixmeno.Geometry;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components;

/// <summary>
/// A part of a widget: drawing, input handling, layout or behaviour. It is active while it and its
/// widget are; the widget draws its render node in component order and passes the mouse to the
/// components from the last to the first.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public abstract class WidgetComponent : IToggleTarget
{
    /// <summary>
    /// Rect or size differences below this are taken as rounding noise.
    /// </summary>
    const float SignificantDifference = 0.01f;

    /// <summary>
    /// Holds what this component draws. It is enabled while the component is self active.
    /// </summary>
    protected readonly InternalNode _renderNode = new InternalNode();

    /// <summary>
    /// Callbacks queued while the widget had no root; they go to the root once there is one.
    /// </summary>
    readonly List<(Action callback, bool excludeOnGuiInput, int callOrder)> _pendingCallbacks = new();
    bool p_selfActive = true;
    bool _isActive;

    public event EventHandler<EventArgs>? Activated;
    public event EventHandler<EventArgs>? Deactivated;
    public event EventHandler<EventArgs>? SelfActivated;
    public event EventHandler<EventArgs>? SelfDeactivated;

    protected WidgetComponent()
    {
        _renderNode.Name = GetType().Name;
        _renderNode.IsEnabled = p_selfActive;
    }

    /// <summary>
    /// The widget the component belongs to, or null while it is not added to one.
    /// </summary>
    public Widget? Widget { get; private set; }

    public IGuiRoot? Root => Widget?.Root;

    [Serialize(Optional = true)]
    public bool SelfActive
    {
        get => p_selfActive;
        set
        {
            if(value != p_selfActive)
            {
                p_selfActive = value;
                _renderNode.IsEnabled = value;
                if(value)
                    SelfActivated?.Invoke(this, EventArgs.Empty);
                else
                    SelfDeactivated?.Invoke(this, EventArgs.Empty);
                RefreshIsActive();
            }
        }
    }

    /// <summary>
    /// True while the component is self active and belongs to an active widget.
    /// </summary>
    public bool IsActive => _isActive;

    internal InternalNode RenderNode => _renderNode;

    /// <summary>
    /// Set by the widget while the mouse is over the component, so it knows whether to send
    /// entered or stayed, and left when it goes.
    /// </summary>
    internal bool IsMouseInside { get; set; }

    public void CopySettingsFrom(WidgetComponent other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        SelfActive = other.SelfActive;
    }

    internal void Attach(Widget widget)
    {
        if(Widget != null)
            throw new InvalidOperationException("The component already belongs to a widget.");
        Widget = widget;
        OnComponentAttached(widget);
        widget.Activated += OnWidgetActivatedOrDeactivated;
        widget.Deactivated += OnWidgetActivatedOrDeactivated;
        widget.RootChanged += OnWidgetRootChanged;
        FlushPendingCallbacks();
        RefreshIsActive();
    }

    internal void Detach()
    {
        Widget widget = Widget!;
        if(IsMouseInside)
        {
            IsMouseInside = false;
            OnMouseLeft();
        }
        widget.Activated -= OnWidgetActivatedOrDeactivated;
        widget.Deactivated -= OnWidgetActivatedOrDeactivated;
        widget.RootChanged -= OnWidgetRootChanged;
        // Deactivation runs while the widget is still known, so the hooks can undo what they did.
        SetIsActive(false);
        OnComponentDetaching(widget);
        Widget = null;
    }

    protected virtual void OnComponentAttached(Widget widget)
    {
    }

    protected virtual void OnComponentDetaching(Widget widget)
    {
    }

    protected virtual void OnComponentActivated()
    {
    }

    protected virtual void OnComponentDeactivated()
    {
    }

    /// <summary>
    /// The mouse came over the widget while the component is active. childReacted says whether
    /// something in front already took the mouse; the result says whether this component took it.
    /// </summary>
    protected internal virtual bool OnMouseEntered(ref bool childReacted) => false;

    protected internal virtual bool OnMouseStayed(ref bool childReacted) => false;

    protected internal virtual void OnMouseLeft()
    {
    }

    protected internal virtual void OnUIScaleChanged(float newScale)
    {
    }

    /// <summary>
    /// True to keep the widget drawn for now although it was switched off.
    /// </summary>
    protected internal virtual bool ShouldForceWidgetRenderingWhenInactive() => false;

    /// <summary>
    /// Widgets that belong with this one although they are not below it, such as its children or
    /// a submenu.
    /// </summary>
    protected internal virtual IEnumerable<Widget> GetChainedWidgets() => Enumerable.Empty<Widget>();

    protected internal virtual IEnumerable<Widget> GetWidgetsUnderPoint(Vector2 uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget>? condition = null) => Enumerable.Empty<Widget>();

    /// <summary>
    /// Runs the callback once before the root's next input or draw pass, or only before the next
    /// draw pass when excludeOnGuiInput is set. Lower call orders run first.
    /// </summary>
    protected void AddOneTimePreGuiInputOrDrawCallback(Action callback, bool excludeOnGuiInput, int callOrder)
    {
        if(callback == null)
            throw new ArgumentNullException(nameof(callback));
        IGuiRoot? root = Root;
        if(root == null)
            _pendingCallbacks.Add((callback, excludeOnGuiInput, callOrder));
        else
            QueueCallback(root, callback, excludeOnGuiInput, callOrder);
    }

    protected static bool IsSignificantChange(Rect oldRect, Rect newRect) =>
        MathF.Abs(oldRect.X - newRect.X) > SignificantDifference ||
        MathF.Abs(oldRect.Y - newRect.Y) > SignificantDifference ||
        MathF.Abs(oldRect.Width - newRect.Width) > SignificantDifference ||
        MathF.Abs(oldRect.Height - newRect.Height) > SignificantDifference;

    protected static bool IsSignificantChange(Vector2? oldValue, Vector2? newValue)
    {
        if(oldValue.HasValue != newValue.HasValue)
            return true;
        if(!oldValue.HasValue)
            return false;
        return MathF.Abs(oldValue.Value.X - newValue!.Value.X) > SignificantDifference ||
               MathF.Abs(oldValue.Value.Y - newValue.Value.Y) > SignificantDifference;
    }

    static void QueueCallback(IGuiRoot root, Action callback, bool excludeOnGuiInput, int callOrder)
    {
        if(excludeOnGuiInput)
            root.AddOneTimePreDrawCallback(_ => callback(), callOrder);
        else
            root.AddOneTimePreInputOrDrawCallback(_ => callback(), callOrder);
    }

    void FlushPendingCallbacks()
    {
        IGuiRoot? root = Root;
        if(root != null && _pendingCallbacks.Count > 0)
        {
            foreach(var (callback, excludeOnGuiInput, callOrder) in _pendingCallbacks)
                QueueCallback(root, callback, excludeOnGuiInput, callOrder);
            _pendingCallbacks.Clear();
        }
    }

    void RefreshIsActive() => SetIsActive(Widget != null && Widget.IsActive && p_selfActive);

    void SetIsActive(bool isActive)
    {
        if(isActive != _isActive)
        {
            _isActive = isActive;
            if(isActive)
            {
                OnComponentActivated();
                Activated?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnComponentDeactivated();
                Deactivated?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    void OnWidgetActivatedOrDeactivated(object? sender, EventArgs e) => RefreshIsActive();

    void OnWidgetRootChanged(object? sender, EventArgs e) => FlushPendingCallbacks();
}
