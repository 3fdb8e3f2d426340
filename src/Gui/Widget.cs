using System.Collections.ObjectModel;
using Ixmeno.Geometry;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Masking;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Status;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Gui.Components.ToolTips;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A rectangle in a GUI tree, made of components. Its rect is the parent's rect times AnchorRect
/// plus the Rect offsets, with auto size applied on top. It is active while it is switched on and
/// its parent is active; it draws its components in order and passes the mouse to them front to
/// back.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class Widget : IChildWidget, IRectProvider, IFrameEvents, IWidgetStatus, IToggleTarget
{
    /// <summary>
    /// How many times a rect refresh is redone when its own events ask for another one, before
    /// the result is left as it is.
    /// </summary>
    const int MaxRectPasses = 8;

    static Widget? p_default;

    readonly InternalNode _renderNode = new InternalNode();
    /// <summary>
    /// The clipping node a mask put around a component, standing in for the component's own node.
    /// </summary>
    readonly Dictionary<WidgetComponent, InternalNode> _maskNodes = new();
    /// <summary>
    /// Scratch list for walking the components while handlers may change them.
    /// </summary>
    readonly List<WidgetComponent> _componentsCopy = new();

    IWidgetParent? _parent;
    IGuiRoot? p_root;
    Rect p_anchorRect;
    Rect p_rect;
    DockMode p_dockMode;
    Rect _localRect;
    Rect _screenRect;
    /// <summary>
    /// The offsets _localRect was worked out from; offsets set during a refresh are not in it yet.
    /// </summary>
    Rect _rectAtUpdate;
    bool _autoWidthApplied;
    bool _autoHeightApplied;
    bool _refreshingRects;
    bool _rectsDirty;
    bool p_selfActive = true;
    bool p_selfInputActive = true;
    bool _isActive;
    bool _isInputActive;
    bool _isRenderingActive;
    bool _isSelfRenderingActive = true;
    bool _isWatchingForcedRendering;
    bool _isMouseOver;

    EventHandler<EventArgs>? e_beforeDraw;
    EventHandler<EventArgs>? e_beforeDrawDescendants;
    EventHandler<EventArgs>? e_afterDraw;
    EventHandler<EventArgs>? e_afterDrawDescendants;
    EventHandler<EventArgs>? e_beforeInput;
    EventHandler<EventArgs>? e_beforeInputDescendants;
    EventHandler<EventArgs>? e_afterInput;
    EventHandler<EventArgs>? e_afterInputDescendants;
    EventHandler<EventArgs>? e_selfActivated;
    EventHandler<EventArgs>? e_selfDeactivated;
    EventHandler<EventArgs>? e_selfInputActivated;
    EventHandler<EventArgs>? e_selfInputDeactivated;
    EventHandler<EventArgs>? e_selfRenderingActivated;
    EventHandler<EventArgs>? e_selfRenderingDeactivated;

    /// <summary>
    /// The settings a new widget starts with, built on first read.
    /// </summary>
    public static Widget Default
    {
        get
        {
            // Built with a null source so the constructor does not read Default again.
            if(p_default == null)
                p_default = new Widget(null);
            return p_default;
        }
        set => p_default = value;
    }

    public event EventHandler<RectEventArgs>? LocalRectChanged;
    public event EventHandler<RectEventArgs>? LocalRectSizeChanged;
    public event EventHandler<RectEventArgs>? ScreenRectChanged;
    public event EventHandler<RectEventArgs>? ScreenRectLocationChanged;
    public event EventHandler<RectEventArgs>? ScreenRectSizeChanged;
    public event EventHandler<EventArgs>? Activated;
    public event EventHandler<EventArgs>? Deactivated;
    public event EventHandler<EventArgs>? InputActivated;
    public event EventHandler<EventArgs>? InputDeactivated;
    public event EventHandler<EventArgs>? RenderingActivated;
    public event EventHandler<EventArgs>? RenderingDeactivated;
    public event EventHandler<EventArgs>? RootChanged;

    /// <summary>
    /// Lets docking parents place the widget again when it moves to another edge.
    /// </summary>
    internal event EventHandler<EventArgs>? DockModeChanged;

    /// <summary>
    /// A widget carries no transform of its own, so this never changes and subscriptions are
    /// dropped.
    /// </summary>
    public event EventHandler<EventArgs> HasIdentityTransformChanged
    {
        add { }
        remove { }
    }

    public Widget() : this(Default)
    {
    }

    public Widget(Widget copySettingsFrom)
    {
        _renderNode.Name = GetType().Name;
        Components = new ComponentCollection(this);
        ComponentToggles = new ComponentToggleCollection();
        AutoSize = new WidgetAutoSize();
        Components.Add(AutoSize);

        if(copySettingsFrom != null)
            CopySettingsFrom(copySettingsFrom);
    }

    #region Components

    /// <summary>
    /// The components in draw order: later ones are drawn on top and get the mouse first.
    /// </summary>
    public ComponentCollection Components { get; }

    /// <summary>
    /// Toggles that switch components, or other widgets, on and off.
    /// </summary>
    public ComponentToggleCollection ComponentToggles { get; }

    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetAutoSize AutoSize { get; }

    /// <summary>
    /// Clips the given components to the mask's rect while the mask is on.
    /// </summary>
    protected void AddMask(IMask mask, params WidgetComponent[] masked)
    {
        if(mask == null)
            throw new ArgumentNullException(nameof(mask));
        if(masked == null)
            throw new ArgumentNullException(nameof(masked));
        foreach(WidgetComponent component in masked)
        {
            var maskNode = new InternalNode();
            maskNode.Name = nameof(IMask);
            maskNode.Clipper = mask.MaskRect;
            // The mask node takes the component's place in the widget's node, so a component
            // added later is wrapped as well.
            int index = Components.IndexOf(component);
            IRenderTreeNode inner = GetSlotNode(component);
            if(index >= 0)
                _renderNode.RemoveAt(index);
            maskNode.Add(inner);
            _maskNodes[component] = maskNode;
            if(index >= 0)
                _renderNode.Insert(index, maskNode);
            mask.MaskChanged += (sender, e) => maskNode.Clipper = mask.MaskRect;
        }
    }

    IRenderTreeNode GetSlotNode(WidgetComponent component) =>
        _maskNodes.TryGetValue(component, out InternalNode? maskNode) ? maskNode : component.RenderNode;

    void OnComponentInserted(int index, WidgetComponent component)
    {
        _renderNode.Insert(index, GetSlotNode(component));
        component.Attach(this);
    }

    void OnComponentRemoved(int index, WidgetComponent component)
    {
        _renderNode.RemoveAt(index);
        component.Detach();
    }

    #endregion

    #region Settings

    public void CopySettingsFrom(Widget other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        p_anchorRect = other.p_anchorRect;
        p_rect = other.p_rect;
        DockMode = other.DockMode;
        InputBlockMode = other.InputBlockMode;
        AutoSize.CopySettingsFrom(other.AutoSize);
        SelfInputActive = other.SelfInputActive;
        SelfActive = other.SelfActive;
        RefreshRects();
        ComponentToggles.ApplyAll();
    }

    /// <summary>
    /// Runs the base class's copy, then the caller's own. Toggled targets are then set from their
    /// toggles again, since the copies may have overwritten them.
    /// </summary>
    protected void DoCopySettingsFrom<T>(Action<T> baseCopy, T other, Action copyOwn)
    {
        if(baseCopy == null)
            throw new ArgumentNullException(nameof(baseCopy));
        if(copyOwn == null)
            throw new ArgumentNullException(nameof(copyOwn));
        baseCopy(other);
        copyOwn();
        ComponentToggles.ApplyAll();
    }

    [Serialize(Optional = true)]
    public InputBlockMode InputBlockMode { get; set; }

    #endregion

    #region Rects

    /// <summary>
    /// The part of the parent's rect the widget spans, as fractions: (0, 0, 1, 1) fills the
    /// parent, (1, 0, 0, 0) pins the widget to the parent's top right corner. An axis it spans
    /// takes its size from the anchor, so a size the widget had there (e.g. copied from a
    /// preset) is dropped rather than added to it.
    /// </summary>
    [Serialize(Optional = true)]
    public Rect AnchorRect
    {
        get => p_anchorRect;
        set
        {
            if(value != p_anchorRect)
            {
                p_anchorRect = value;
                if(value.Width != 0)
                    p_rect.Width = 0;
                if(value.Height != 0)
                    p_rect.Height = 0;
                RefreshRects();
            }
        }
    }

    /// <summary>
    /// AnchorRect in percent.
    /// </summary>
    public Rect PercentileRect
    {
        get => new Rect(p_anchorRect.X * 100, p_anchorRect.Y * 100, p_anchorRect.Width * 100, p_anchorRect.Height * 100);
        set => AnchorRect = new Rect(value.X / 100, value.Y / 100, value.Width / 100, value.Height / 100);
    }

    /// <summary>
    /// The anchor width in percent of the parent's width.
    /// </summary>
    public float PercentileWidth
    {
        get => p_anchorRect.Width * 100;
        set
        {
            Rect anchorRect = p_anchorRect;
            anchorRect.Width = value / 100;
            AnchorRect = anchorRect;
        }
    }

    /// <summary>
    /// Offsets added to the anchored rect, in UI units.
    /// </summary>
    [Serialize(Optional = true)]
    public Rect Rect
    {
        get => p_rect;
        set
        {
            if(value != p_rect)
            {
                p_rect = value;
                RefreshRects();
            }
        }
    }

    public Vector2 Location
    {
        get => p_rect.Location;
        set
        {
            Rect rect = p_rect;
            rect.Location = value;
            Rect = rect;
        }
    }

    public Vector2 Size
    {
        get => p_rect.Size;
        set
        {
            Rect rect = p_rect;
            rect.Size = value;
            Rect = rect;
        }
    }

    public float Width
    {
        get => p_rect.Width;
        set
        {
            Rect rect = p_rect;
            rect.Width = value;
            Rect = rect;
        }
    }

    public float Height
    {
        get => p_rect.Height;
        set
        {
            Rect rect = p_rect;
            rect.Height = value;
            Rect = rect;
        }
    }

    /// <summary>
    /// The edge the widget takes when its parent docks its children.
    /// </summary>
    [Serialize(Optional = true)]
    public DockMode DockMode
    {
        get => p_dockMode;
        set
        {
            if(value != p_dockMode)
            {
                p_dockMode = value;
                DockModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The rect relative to the parent's rect.
    /// </summary>
    public Rect LocalRect => _localRect;

    public Rect ScreenRect => _screenRect;

    public bool HasIdentityTransform => true;

    /// <summary>
    /// Works the rects out again. A refresh asked for while one runs, e.g. by an auto size that
    /// follows this widget's own size, is done right after it.
    /// </summary>
    internal void RefreshRects()
    {
        if(_refreshingRects)
        {
            _rectsDirty = true;
            return;
        }
        _refreshingRects = true;
        try
        {
            int passes = 0;
            do
            {
                _rectsDirty = false;
                UpdateRects();
            }
            while(_rectsDirty && ++passes < MaxRectPasses);
        }
        finally
        {
            _refreshingRects = false;
        }
    }

    /// <summary>
    /// Moves the widget so its local rect lands on the target, and sizes it on the axes asked for.
    /// An axis the auto size decides keeps its size.
    /// </summary>
    internal void SetLocalRect(Rect target, bool setWidth, bool setHeight)
    {
        // The local rect moves one for one with the offsets, so the offsets are moved by the
        // distance to the target, counting offsets set since the rects were last worked out.
        Rect rect = p_rect;
        rect.X += target.X - (_localRect.X + p_rect.X - _rectAtUpdate.X);
        rect.Y += target.Y - (_localRect.Y + p_rect.Y - _rectAtUpdate.Y);
        if(setWidth && !_autoWidthApplied)
            rect.Width += target.Width - (_localRect.Width + p_rect.Width - _rectAtUpdate.Width);
        if(setHeight && !_autoHeightApplied)
            rect.Height += target.Height - (_localRect.Height + p_rect.Height - _rectAtUpdate.Height);
        Rect = rect;
    }

    void UpdateRects()
    {
        Rect parentRect = _parent?.RectProvider.ScreenRect ?? Rect.Zero;
        _rectAtUpdate = p_rect;
        var local = new Rect(
            parentRect.Width * p_anchorRect.X + p_rect.X,
            parentRect.Height * p_anchorRect.Y + p_rect.Y,
            parentRect.Width * p_anchorRect.Width + p_rect.Width,
            parentRect.Height * p_anchorRect.Height + p_rect.Height);
        // The auto size replaces the size around the anchor point: anchor 0.5 keeps the centre.
        _autoWidthApplied = AutoSize.AutoWidthMode == AutoSizeMode.Enable && !(_parent?.SuppressChildAutoWidth(this) ?? false);
        if(_autoWidthApplied)
        {
            float width = AutoSize.DesiredScreenWidth;
            local.X += (local.Width - width) * AutoSize.Anchor.X;
            local.Width = width;
        }
        _autoHeightApplied = AutoSize.AutoHeightMode == AutoSizeMode.Enable && !(_parent?.SuppressChildAutoHeight(this) ?? false);
        if(_autoHeightApplied)
        {
            float height = AutoSize.DesiredScreenHeight;
            local.Y += (local.Height - height) * AutoSize.Anchor.Y;
            local.Height = height;
        }
        var screen = new Rect(parentRect.X + local.X, parentRect.Y + local.Y, local.Width, local.Height);

        Rect oldLocal = _localRect;
        Rect oldScreen = _screenRect;
        _localRect = local;
        _screenRect = screen;
        // The widget itself is the sender: parents look their child up by it.
        if(local != oldLocal)
        {
            var args = new RectEventArgs(local, oldLocal);
            LocalRectChanged?.Invoke(this, args);
            if(local.Width != oldLocal.Width || local.Height != oldLocal.Height)
                LocalRectSizeChanged?.Invoke(this, args);
        }
        if(screen != oldScreen)
        {
            var args = new RectEventArgs(screen, oldScreen);
            ScreenRectChanged?.Invoke(this, args);
            if(screen.X != oldScreen.X || screen.Y != oldScreen.Y)
                ScreenRectLocationChanged?.Invoke(this, args);
            if(screen.Width != oldScreen.Width || screen.Height != oldScreen.Height)
                ScreenRectSizeChanged?.Invoke(this, args);
        }
    }

    void OnParentRectChanged(object? sender, RectEventArgs e) => RefreshRects();

    #endregion

    #region Activation

    /// <summary>
    /// The widget's own switch. The widget is active while this is on and its parent is active.
    /// </summary>
    [Serialize(Optional = true)]
    public bool SelfActive
    {
        get => p_selfActive;
        set
        {
            if(value != p_selfActive)
            {
                p_selfActive = value;
                if(value)
                    e_selfActivated?.Invoke(this, EventArgs.Empty);
                else
                    e_selfDeactivated?.Invoke(this, EventArgs.Empty);
                RefreshStatus();
            }
        }
    }

    /// <summary>
    /// The widget's own input switch; off leaves the widget drawn but not taking the mouse.
    /// </summary>
    [Serialize(Optional = true)]
    public bool SelfInputActive
    {
        get => p_selfInputActive;
        set
        {
            if(value != p_selfInputActive)
            {
                p_selfInputActive = value;
                if(value)
                    e_selfInputActivated?.Invoke(this, EventArgs.Empty);
                else
                    e_selfInputDeactivated?.Invoke(this, EventArgs.Empty);
                RefreshStatus();
            }
        }
    }

    public bool IsActive => _isActive;

    public bool IsInputActive => _isInputActive;

    /// <summary>
    /// True while the widget is drawn: it is active, or switched off but kept drawn by a component
    /// that asks for it, and its parent is drawn.
    /// </summary>
    public bool IsRenderingActive => _isRenderingActive;

    public IWidgetStatus Status => this;

    bool IWidgetStatus.IsSelfRenderingActive => _isSelfRenderingActive;

    event EventHandler<EventArgs> IWidgetStatus.SelfActivated
    {
        add => e_selfActivated += value;
        remove => e_selfActivated -= value;
    }
    event EventHandler<EventArgs> IWidgetStatus.SelfDeactivated
    {
        add => e_selfDeactivated += value;
        remove => e_selfDeactivated -= value;
    }
    event EventHandler<EventArgs> IWidgetStatus.SelfInputActivated
    {
        add => e_selfInputActivated += value;
        remove => e_selfInputActivated -= value;
    }
    event EventHandler<EventArgs> IWidgetStatus.SelfInputDeactivated
    {
        add => e_selfInputDeactivated += value;
        remove => e_selfInputDeactivated -= value;
    }
    event EventHandler<EventArgs> IWidgetStatus.SelfRenderingActivated
    {
        add => e_selfRenderingActivated += value;
        remove => e_selfRenderingActivated -= value;
    }
    event EventHandler<EventArgs> IWidgetStatus.SelfRenderingDeactivated
    {
        add => e_selfRenderingDeactivated += value;
        remove => e_selfRenderingDeactivated -= value;
    }

    /// <summary>
    /// True while a component asks to keep the widget drawn although it is switched off. Unless
    /// ignoreSelfActive is set, a widget that is switched on never asks.
    /// </summary>
    public bool ShouldForceWidgetRenderingWhenInactive(bool ignoreSelfActive)
    {
        if(!ignoreSelfActive && p_selfActive)
            return false;
        foreach(WidgetComponent component in Components)
        {
            if(component.ShouldForceWidgetRenderingWhenInactive())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Works the combined states out from the own switches and the parent's status and raises the
    /// events of those that changed: switching off goes from input down to self rendering,
    /// switching on the other way round.
    /// </summary>
    void RefreshStatus()
    {
        bool parentRendering = _parent != null && _parent.WidgetStatus.IsRenderingActive;
        bool parentInput = _parent != null && _parent.WidgetStatus.IsInputActive;
        // A widget switched off keeps drawing only as long as it was drawn and a component asks.
        bool selfRendering = p_selfActive || (_isSelfRenderingActive && ShouldForceWidgetRenderingWhenInactive(true));
        bool active = p_selfActive && parentRendering;
        bool rendering = selfRendering && parentRendering;
        bool input = active && p_selfInputActive && parentInput;

        if(!input && _isInputActive)
        {
            _isInputActive = false;
            InputDeactivated?.Invoke(this, EventArgs.Empty);
        }
        if(!active && _isActive)
        {
            _isActive = false;
            Deactivated?.Invoke(this, EventArgs.Empty);
        }
        if(!rendering && _isRenderingActive)
        {
            _isRenderingActive = false;
            RenderingDeactivated?.Invoke(this, EventArgs.Empty);
        }
        if(!selfRendering && _isSelfRenderingActive)
        {
            _isSelfRenderingActive = false;
            _renderNode.IsEnabled = false;
            e_selfRenderingDeactivated?.Invoke(this, EventArgs.Empty);
        }
        if(selfRendering && !_isSelfRenderingActive)
        {
            _isSelfRenderingActive = true;
            _renderNode.IsEnabled = true;
            e_selfRenderingActivated?.Invoke(this, EventArgs.Empty);
        }
        if(rendering && !_isRenderingActive)
        {
            _isRenderingActive = true;
            RenderingActivated?.Invoke(this, EventArgs.Empty);
        }
        if(active && !_isActive)
        {
            _isActive = true;
            Activated?.Invoke(this, EventArgs.Empty);
        }
        if(input && !_isInputActive)
        {
            _isInputActive = true;
            InputActivated?.Invoke(this, EventArgs.Empty);
        }

        // While drawing is forced, the request is checked again every frame until it ends.
        bool watchForced = !p_selfActive && _isSelfRenderingActive;
        if(watchForced != _isWatchingForcedRendering)
        {
            _isWatchingForcedRendering = watchForced;
            if(watchForced)
                BeforeFrameDraw += OnForcedRenderingFrame;
            else
                BeforeFrameDraw -= OnForcedRenderingFrame;
        }
    }

    void OnParentStatusChanged(object? sender, EventArgs e) => RefreshStatus();

    void OnForcedRenderingFrame(object? sender, EventArgs e) => RefreshStatus();

    #endregion

    #region Hierarchy

    public IGuiRoot? Root => p_root;

    /// <summary>
    /// Shows the tooltips of this widget and those below it that have no display of their own.
    /// </summary>
    public IToolTipDisplay? ToolTipDisplay { get; set; }

    public IToolTipDisplay? GetToolTipDisplay() => ToolTipDisplay ?? _parent?.ToolTipDisplay;

    /// <summary>
    /// Sets the root; components holding children pass it on to them through RootChanged.
    /// </summary>
    public void SetRootRecursive(IGuiRoot root)
    {
        if(root != p_root)
        {
            p_root = root;
            RootChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void SetParent(IWidgetParent parent)
    {
        if(parent == null)
            throw new ArgumentNullException(nameof(parent));
        if(_parent != null)
            throw new InvalidOperationException("The widget already has a parent.");
        _parent = parent;
        _parent.RectProvider.ScreenRectChanged += OnParentRectChanged;
        IWidgetStatus status = _parent.WidgetStatus;
        status.RenderingActivated += OnParentStatusChanged;
        status.RenderingDeactivated += OnParentStatusChanged;
        status.InputActivated += OnParentStatusChanged;
        status.InputDeactivated += OnParentStatusChanged;
        HookParentFrameEvents(_parent.FrameEvents, true);
        RefreshRects();
        RefreshStatus();
    }

    public void UnsetParent()
    {
        if(_parent == null)
            return;
        OnMouseLeftParent();
        _parent.RectProvider.ScreenRectChanged -= OnParentRectChanged;
        IWidgetStatus status = _parent.WidgetStatus;
        status.RenderingActivated -= OnParentStatusChanged;
        status.RenderingDeactivated -= OnParentStatusChanged;
        status.InputActivated -= OnParentStatusChanged;
        status.InputDeactivated -= OnParentStatusChanged;
        HookParentFrameEvents(_parent.FrameEvents, false);
        _parent = null;
        RefreshRects();
        RefreshStatus();
    }

    public IRenderTreeNode GetRenderNode() => _renderNode;

    public void OnUIScaleChanged(float newScale)
    {
        _componentsCopy.AddRange(Components);
        try
        {
            foreach(WidgetComponent component in _componentsCopy)
                component.OnUIScaleChanged(newScale);
        }
        finally
        {
            _componentsCopy.Clear();
        }
    }

    /// <summary>
    /// The active widgets whose rect holds the point, front to back: those below a component
    /// first, then the widget itself.
    /// </summary>
    public IEnumerable<Widget> GetWidgetsUnderPoint(Vector2 uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget>? condition = null)
    {
        if(!_isActive || (inputActiveOnly && !_isInputActive))
            yield break;
        for(int i = Components.Count - 1; i >= 0; i--)
        {
            foreach(Widget widget in Components[i].GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
                yield return widget;
        }
        if(_screenRect.Contains(uiPoint) && (condition == null || condition(this)))
            yield return this;
    }

    #endregion

    #region Input

    /// <summary>
    /// While the mouse is over the widget and nothing in front took it, the active components get
    /// it from the last to the first. The widget takes the mouse when a component did, or always
    /// with InputBlockMode.Always.
    /// </summary>
    public bool OnMouseInParent(bool otherReacted)
    {
        if(otherReacted || !_isInputActive || p_root == null || !_screenRect.Contains(p_root.UIMouseLocation))
        {
            OnMouseLeftParent();
            return false;
        }

        _isMouseOver = true;
        bool reacted = false;
        _componentsCopy.AddRange(Components);
        try
        {
            for(int i = _componentsCopy.Count - 1; i >= 0; i--)
            {
                WidgetComponent component = _componentsCopy[i];
                if(component.Widget != this)
                    continue;
                if(component.IsActive)
                {
                    bool componentReacted = component.IsMouseInside ? component.OnMouseStayed(ref reacted) : component.OnMouseEntered(ref reacted);
                    component.IsMouseInside = true;
                    reacted = componentReacted || reacted;
                }
                else if(component.IsMouseInside)
                {
                    component.IsMouseInside = false;
                    component.OnMouseLeft();
                }
            }
        }
        finally
        {
            _componentsCopy.Clear();
        }
        return reacted || InputBlockMode == InputBlockMode.Always;
    }

    public void OnMouseLeftParent()
    {
        if(!_isMouseOver)
            return;
        _isMouseOver = false;
        _componentsCopy.AddRange(Components);
        try
        {
            foreach(WidgetComponent component in _componentsCopy)
            {
                if(component.IsMouseInside && component.Widget == this)
                {
                    component.IsMouseInside = false;
                    component.OnMouseLeft();
                }
            }
        }
        finally
        {
            _componentsCopy.Clear();
        }
    }

    #endregion

    #region Frame Events

    // Each pair of events (plain and Descendants) hooks the parent's Descendants event only while
    // one of the two has handlers, like WidgetChildren does.

    public event EventHandler<EventArgs> BeforeFrameDraw
    {
        add
        {
            if(e_beforeDraw == null && e_beforeDrawDescendants == null && _parent != null)
                _parent.FrameEvents.BeforeFrameDrawDescendants += OnParentBeforeFrameDraw;
            e_beforeDraw += value;
        }
        remove
        {
            e_beforeDraw -= value;
            if(e_beforeDraw == null && e_beforeDrawDescendants == null && _parent != null)
                _parent.FrameEvents.BeforeFrameDrawDescendants -= OnParentBeforeFrameDraw;
        }
    }
    event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendants
    {
        add
        {
            if(e_beforeDraw == null && e_beforeDrawDescendants == null && _parent != null)
                _parent.FrameEvents.BeforeFrameDrawDescendants += OnParentBeforeFrameDraw;
            e_beforeDrawDescendants += value;
        }
        remove
        {
            e_beforeDrawDescendants -= value;
            if(e_beforeDraw == null && e_beforeDrawDescendants == null && _parent != null)
                _parent.FrameEvents.BeforeFrameDrawDescendants -= OnParentBeforeFrameDraw;
        }
    }
    public event EventHandler<EventArgs> AfterFrameDraw
    {
        add
        {
            if(e_afterDraw == null && e_afterDrawDescendants == null && _parent != null)
                _parent.FrameEvents.AfterFrameDrawDescendants += OnParentAfterFrameDraw;
            e_afterDraw += value;
        }
        remove
        {
            e_afterDraw -= value;
            if(e_afterDraw == null && e_afterDrawDescendants == null && _parent != null)
                _parent.FrameEvents.AfterFrameDrawDescendants -= OnParentAfterFrameDraw;
        }
    }
    event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendants
    {
        add
        {
            if(e_afterDraw == null && e_afterDrawDescendants == null && _parent != null)
                _parent.FrameEvents.AfterFrameDrawDescendants += OnParentAfterFrameDraw;
            e_afterDrawDescendants += value;
        }
        remove
        {
            e_afterDrawDescendants -= value;
            if(e_afterDraw == null && e_afterDrawDescendants == null && _parent != null)
                _parent.FrameEvents.AfterFrameDrawDescendants -= OnParentAfterFrameDraw;
        }
    }
    public event EventHandler<EventArgs> BeforeFrameInput
    {
        add
        {
            if(e_beforeInput == null && e_beforeInputDescendants == null && _parent != null)
                _parent.FrameEvents.BeforeFrameInputDescendants += OnParentBeforeFrameInput;
            e_beforeInput += value;
        }
        remove
        {
            e_beforeInput -= value;
            if(e_beforeInput == null && e_beforeInputDescendants == null && _parent != null)
                _parent.FrameEvents.BeforeFrameInputDescendants -= OnParentBeforeFrameInput;
        }
    }
    event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendants
    {
        add
        {
            if(e_beforeInput == null && e_beforeInputDescendants == null && _parent != null)
                _parent.FrameEvents.BeforeFrameInputDescendants += OnParentBeforeFrameInput;
            e_beforeInputDescendants += value;
        }
        remove
        {
            e_beforeInputDescendants -= value;
            if(e_beforeInput == null && e_beforeInputDescendants == null && _parent != null)
                _parent.FrameEvents.BeforeFrameInputDescendants -= OnParentBeforeFrameInput;
        }
    }
    public event EventHandler<EventArgs> AfterFrameInput
    {
        add
        {
            if(e_afterInput == null && e_afterInputDescendants == null && _parent != null)
                _parent.FrameEvents.AfterFrameInputDescendants += OnParentAfterFrameInput;
            e_afterInput += value;
        }
        remove
        {
            e_afterInput -= value;
            if(e_afterInput == null && e_afterInputDescendants == null && _parent != null)
                _parent.FrameEvents.AfterFrameInputDescendants -= OnParentAfterFrameInput;
        }
    }
    event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendants
    {
        add
        {
            if(e_afterInput == null && e_afterInputDescendants == null && _parent != null)
                _parent.FrameEvents.AfterFrameInputDescendants += OnParentAfterFrameInput;
            e_afterInputDescendants += value;
        }
        remove
        {
            e_afterInputDescendants -= value;
            if(e_afterInput == null && e_afterInputDescendants == null && _parent != null)
                _parent.FrameEvents.AfterFrameInputDescendants -= OnParentAfterFrameInput;
        }
    }

    /// <summary>
    /// Hooks or unhooks the parent's events for every pair that has handlers, when the parent is
    /// set or unset.
    /// </summary>
    void HookParentFrameEvents(IFrameEvents frameEvents, bool hook)
    {
        if(e_beforeDraw != null || e_beforeDrawDescendants != null)
        {
            if(hook)
                frameEvents.BeforeFrameDrawDescendants += OnParentBeforeFrameDraw;
            else
                frameEvents.BeforeFrameDrawDescendants -= OnParentBeforeFrameDraw;
        }
        if(e_afterDraw != null || e_afterDrawDescendants != null)
        {
            if(hook)
                frameEvents.AfterFrameDrawDescendants += OnParentAfterFrameDraw;
            else
                frameEvents.AfterFrameDrawDescendants -= OnParentAfterFrameDraw;
        }
        if(e_beforeInput != null || e_beforeInputDescendants != null)
        {
            if(hook)
                frameEvents.BeforeFrameInputDescendants += OnParentBeforeFrameInput;
            else
                frameEvents.BeforeFrameInputDescendants -= OnParentBeforeFrameInput;
        }
        if(e_afterInput != null || e_afterInputDescendants != null)
        {
            if(hook)
                frameEvents.AfterFrameInputDescendants += OnParentAfterFrameInput;
            else
                frameEvents.AfterFrameInputDescendants -= OnParentAfterFrameInput;
        }
    }

    void OnParentBeforeFrameDraw(object? sender, EventArgs e)
    {
        e_beforeDraw?.Invoke(this, EventArgs.Empty);
        e_beforeDrawDescendants?.Invoke(this, EventArgs.Empty);
    }

    void OnParentAfterFrameDraw(object? sender, EventArgs e)
    {
        e_afterDraw?.Invoke(this, EventArgs.Empty);
        e_afterDrawDescendants?.Invoke(this, EventArgs.Empty);
    }

    void OnParentBeforeFrameInput(object? sender, EventArgs e)
    {
        e_beforeInput?.Invoke(this, EventArgs.Empty);
        e_beforeInputDescendants?.Invoke(this, EventArgs.Empty);
    }

    void OnParentAfterFrameInput(object? sender, EventArgs e)
    {
        e_afterInput?.Invoke(this, EventArgs.Empty);
        e_afterInputDescendants?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    /// <summary>
    /// A widget's component list. Adding a component attaches it to the widget and puts its render
    /// node at the same place in the widget's node; removing detaches it.
    /// </summary>
    public class ComponentCollection : Collection<WidgetComponent>
    {
        readonly Widget _widget;

        internal ComponentCollection(Widget widget) => _widget = widget;

        protected override void InsertItem(int index, WidgetComponent item)
        {
            if(item == null)
                throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            _widget.OnComponentInserted(index, item);
        }

        protected override void RemoveItem(int index)
        {
            WidgetComponent item = this[index];
            base.RemoveItem(index);
            _widget.OnComponentRemoved(index, item);
        }

        protected override void SetItem(int index, WidgetComponent item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while(Count > 0)
                RemoveItem(Count - 1);
        }
    }
}
