using Ixmeno.Geometry;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Children;

/// <summary>
/// Children docked to the edges in list order: each self active child takes its own width (left,
/// right) or height (top, bottom) from the edge of the space the earlier ones left, across that
/// whole space. The space left over is this component's rect, for the widget's other children.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetDockedChildren<TChild> : WidgetChildren<TChild>, IRectProvider where TChild : Widget
{
    /// <summary>
    /// How often docking is redone when a child did not end up where it was put, e.g. because
    /// its width follows its height.
    /// </summary>
    const int MaxDockPasses = 8;

    readonly List<(TChild child, Rect target)> _placed = new();
    readonly SimpleRectProvider _remainingRect;
    IDesiredSizeProvider? p_remainderContentsDesiredSizeProvider;
    bool _isDocking;

    public event EventHandler<RectEventArgs> ScreenRectChanged
    {
        add => _remainingRect.ScreenRectChanged += value;
        remove => _remainingRect.ScreenRectChanged -= value;
    }
    public event EventHandler<RectEventArgs> ScreenRectLocationChanged
    {
        add => _remainingRect.ScreenRectLocationChanged += value;
        remove => _remainingRect.ScreenRectLocationChanged -= value;
    }
    public event EventHandler<RectEventArgs> ScreenRectSizeChanged
    {
        add => _remainingRect.ScreenRectSizeChanged += value;
        remove => _remainingRect.ScreenRectSizeChanged -= value;
    }

    public WidgetDockedChildren(IRectProvider rectProvider) : base(rectProvider)
    {
        _remainingRect = new SimpleRectProvider(OffsetClientScreenRect, this);
        ChildAdded += OnChildAdded;
        ChildRemoved += OnChildRemoved;
        ChildOrderChanged += OnChildOrderChanged;
        OffsetClientScreenRectChanged += OnClientRectChanged;
    }

    /// <summary>
    /// The space the docked children leave free.
    /// </summary>
    public Rect ScreenRect => _remainingRect.ScreenRect;

    /// <summary>
    /// The desired size of what fills the space the docked children leave; they are stacked
    /// around it.
    /// </summary>
    public IDesiredSizeProvider? RemainderContentsDesiredSizeProvider
    {
        get => p_remainderContentsDesiredSizeProvider;
        set
        {
            if(p_remainderContentsDesiredSizeProvider != null)
            {
                p_remainderContentsDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= OnRemainderDesiredSizeChanged;
                p_remainderContentsDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= OnRemainderDesiredSizeChanged;
            }
            p_remainderContentsDesiredSizeProvider = value;
            if(value != null)
            {
                value.DesiredScreenWidthPotentiallyChanged += OnRemainderDesiredSizeChanged;
                value.DesiredScreenHeightPotentiallyChanged += OnRemainderDesiredSizeChanged;
            }
            OnRemainderDesiredSizeChanged(null, EventArgs.Empty);
        }
    }

    public void CopySettingsFrom<T>(WidgetDockedChildren<T> other) where T : Widget
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
    }

    /// <summary>
    /// Called whenever a child is added, removed, switched or resized.
    /// </summary>
    protected override void InvalidateContentsBounds()
    {
        base.InvalidateContentsBounds();
        Dock();
    }

    /// <summary>
    /// Docked children stack their own sizes along the edge they take, around the remainder's
    /// contents; across it they need only what their auto size asks for, since they are stretched
    /// to the space there is.
    /// </summary>
    protected override Vector2 CalculateDesiredSizes()
    {
        float width = p_remainderContentsDesiredSizeProvider?.DesiredScreenWidth ?? 0;
        float height = p_remainderContentsDesiredSizeProvider?.DesiredScreenHeight ?? 0;
        // From the innermost child out: each one adds its own size to the space the later ones
        // need.
        for(int i = Count - 1; i >= 0; i--)
        {
            TChild child = this[i];
            if(!child.SelfActive || child.AutoSize.IgnoreForParentAutoSize)
                continue;
            GetDesiredSizes(child, out float childWidth, out float childHeight);
            if(child.DockMode == DockMode.Left || child.DockMode == DockMode.Right)
            {
                width += childWidth;
                height = Mathx.Max(height, childHeight);
            }
            else
            {
                height += childHeight;
                width = Mathx.Max(width, childWidth);
            }
        }
        return new Vector2(
            width + ClipPadding.Left + ClipPadding.Right + BorderPadding.Left + BorderPadding.Right,
            height + ClipPadding.Top + ClipPadding.Bottom + BorderPadding.Top + BorderPadding.Bottom);
    }

    protected override bool SuppressChildAutoWidth(Widget widget) => widget.DockMode == DockMode.Top || widget.DockMode == DockMode.Bottom;

    protected override bool SuppressChildAutoHeight(Widget widget) => widget.DockMode == DockMode.Left || widget.DockMode == DockMode.Right;

    /// <summary>
    /// A child's size along its edge is its own (auto size or rect); across the edge it is only
    /// the auto size, or nothing.
    /// </summary>
    static void GetDesiredSizes(TChild child, out float width, out float height)
    {
        bool horizontalEdge = child.DockMode == DockMode.Top || child.DockMode == DockMode.Bottom;
        if(child.AutoSize.AutoWidthMode != AutoSizeMode.None)
            width = child.AutoSize.DesiredScreenWidth;
        else
            width = horizontalEdge ? 0 : child.LocalRect.Width;
        if(child.AutoSize.AutoHeightMode != AutoSizeMode.None)
            height = child.AutoSize.DesiredScreenHeight;
        else
            height = horizontalEdge ? child.LocalRect.Height : 0;
    }

    void Dock()
    {
        // The base constructor can get here before the remaining rect exists, and the children
        // moved below report back here while docking runs.
        if(_remainingRect == null || _isDocking)
            return;
        _isDocking = true;
        try
        {
            for(int pass = 0; pass < MaxDockPasses; pass++)
            {
                if(!DockOnce())
                    break;
            }
        }
        finally
        {
            _isDocking = false;
            _placed.Clear();
        }
    }

    /// <summary>
    /// Places the children once and returns true when one of them did not end up where it was put.
    /// </summary>
    bool DockOnce()
    {
        Rect client = OffsetClientScreenRect;
        var remaining = new Rect(0, 0, client.Width, client.Height);
        _placed.Clear();
        foreach(TChild child in this)
        {
            if(!child.SelfActive)
                continue;
            Rect local = child.LocalRect;
            Rect target;
            switch(child.DockMode)
            {
                case DockMode.Left:
                    target = new Rect(remaining.X, remaining.Y, local.Width, remaining.Height);
                    remaining.X += local.Width;
                    remaining.Width = Mathx.Max(remaining.Width - local.Width, 0);
                    break;
                case DockMode.Right:
                    target = new Rect(remaining.Right - local.Width, remaining.Y, local.Width, remaining.Height);
                    remaining.Width = Mathx.Max(remaining.Width - local.Width, 0);
                    break;
                case DockMode.Top:
                    target = new Rect(remaining.X, remaining.Y, remaining.Width, local.Height);
                    remaining.Y += local.Height;
                    remaining.Height = Mathx.Max(remaining.Height - local.Height, 0);
                    break;
                default:
                    target = new Rect(remaining.X, remaining.Bottom - local.Height, remaining.Width, local.Height);
                    remaining.Height = Mathx.Max(remaining.Height - local.Height, 0);
                    break;
            }
            bool horizontalEdge = child.DockMode == DockMode.Top || child.DockMode == DockMode.Bottom;
            child.SetLocalRect(target, horizontalEdge, !horizontalEdge);
            _placed.Add((child, target));
        }
        _remainingRect.ScreenRect = new Rect(client.X + remaining.X, client.Y + remaining.Y, remaining.Width, remaining.Height);

        foreach(var (child, target) in _placed)
        {
            if(IsSignificantChange(child.LocalRect, target))
                return true;
        }
        return false;
    }

    void OnChildAdded(object? sender, ChildEventArgs<TChild> e) => e.Child.DockModeChanged += OnChildDockModeChanged;

    void OnChildRemoved(object? sender, ChildEventArgs<TChild> e) => e.Child.DockModeChanged -= OnChildDockModeChanged;

    void OnChildDockModeChanged(object? sender, EventArgs e)
    {
        // The edge decides which axis the child's auto size may set.
        ((Widget)sender!).RefreshRects();
        InvalidateDesiredWidth();
        InvalidateDesiredHeight();
        Dock();
    }

    void OnRemainderDesiredSizeChanged(object? sender, EventArgs e)
    {
        InvalidateDesiredWidth();
        InvalidateDesiredHeight();
    }

    void OnChildOrderChanged(object? sender, EventArgs e) => Dock();

    void OnClientRectChanged(object? sender, RectEventArgs e) => Dock();
}
