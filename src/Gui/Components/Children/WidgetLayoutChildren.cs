using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Children;

/// <summary>
/// Children placed by a layout algorithm. The layout runs before the root's next input or draw pass
/// after the children, their sizes, the client rect or the settings changed, so many changes in one
/// frame cost one layout.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetLayoutChildren<TChild> : WidgetChildren<TChild> where TChild : Widget
{
    /// <summary>
    /// Runs before the scroll bar refreshes (300 and 400), which read the laid out bounds.
    /// </summary>
    const int LayoutCallOrder = 100;
    /// <summary>
    /// How often in a row a layout is redone because the children did not end up where they were
    /// put, e.g. text that wraps differently at its new width.
    /// </summary>
    const int MaxRelayouts = 8;

    readonly List<TChild> _laidOutChildren = new();
    readonly List<Vector2> _sizes = new();
    ILayoutAlgorithm? p_layoutAlgorithm;
    Vector2 p_widgetPadding;
    bool _needsLayout;
    bool _isLayingOut;
    int _relayouts;

    public WidgetLayoutChildren(IRectProvider rectProvider) : base(rectProvider)
    {
        ChildAdded += OnChildAdded;
        ChildRemoved += OnChildRemoved;
        ChildOrderChanged += OnChildOrderChanged;
        ClientScreenRectSizeChanged += OnClientSizeChanged;
    }

    /// <summary>
    /// Places the self active children; null leaves them where their own rects put them.
    /// </summary>
    [Serialize(Optional = true)]
    public ILayoutAlgorithm? LayoutAlgorithm
    {
        get => p_layoutAlgorithm;
        set
        {
            if(value != p_layoutAlgorithm)
            {
                p_layoutAlgorithm = value;
                // Whether the children's auto size applies depends on the algorithm.
                foreach(TChild child in this)
                    child.RefreshRects();
                InvalidateDesiredWidth();
                InvalidateDesiredHeight();
            }
        }
    }

    /// <summary>
    /// The space between neighbouring children, horizontally and vertically.
    /// </summary>
    [Serialize(Optional = true)]
    public Vector2 WidgetPadding
    {
        get => p_widgetPadding;
        set
        {
            if(value != p_widgetPadding)
            {
                p_widgetPadding = value;
                InvalidateDesiredWidth();
                InvalidateDesiredHeight();
            }
        }
    }

    public void CopySettingsFrom<T>(WidgetLayoutChildren<T> other) where T : Widget
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        LayoutAlgorithm = other.LayoutAlgorithm;
        WidgetPadding = other.WidgetPadding;
    }

    protected override void InvalidateDesiredWidth()
    {
        base.InvalidateDesiredWidth();
        SetNeedsLayout();
    }

    protected override void InvalidateDesiredHeight()
    {
        base.InvalidateDesiredHeight();
        SetNeedsLayout();
    }

    /// <summary>
    /// With an algorithm, the room the children need is what the algorithm arranges them in, at
    /// their desired sizes and the current client size.
    /// </summary>
    protected override Vector2 CalculateDesiredSizes()
    {
        if(p_layoutAlgorithm == null)
            return base.CalculateDesiredSizes();
        _sizes.Clear();
        foreach(TChild child in this)
        {
            if(child.SelfActive)
            {
                Rect? childRect = GetChildDesiredRect(child);
                if(childRect.HasValue)
                    _sizes.Add(childRect.Value.Size);
            }
        }
        Vector2 needed = p_layoutAlgorithm.Arrange(_sizes, ClientScreenRect.Size, p_widgetPadding, new Rect[_sizes.Count]);
        return new Vector2(
            needed.X + ClipPadding.Left + ClipPadding.Right + BorderPadding.Left + BorderPadding.Right,
            needed.Y + ClipPadding.Top + ClipPadding.Bottom + BorderPadding.Top + BorderPadding.Bottom);
    }

    protected override bool SuppressChildAutoWidth(Widget widget) => p_layoutAlgorithm?.SuppressChildAutoWidth ?? false;

    protected override bool SuppressChildAutoHeight(Widget widget) => p_layoutAlgorithm?.SuppressChildAutoHeight ?? false;

    void SetNeedsLayout()
    {
        if(_isLayingOut || _needsLayout || p_layoutAlgorithm == null)
            return;
        _needsLayout = true;
        AddOneTimePreGuiInputOrDrawCallback(DoLayout, excludeOnGuiInput: false, LayoutCallOrder);
    }

    void DoLayout()
    {
        if(!_needsLayout)
            return;
        _needsLayout = false;
        ILayoutAlgorithm? algorithm = p_layoutAlgorithm;
        if(algorithm == null)
            return;

        _laidOutChildren.Clear();
        _sizes.Clear();
        foreach(TChild child in this)
        {
            if(child.SelfActive)
            {
                _laidOutChildren.Add(child);
                _sizes.Add(child.LocalRect.Size);
            }
        }
        var rects = new Rect[_sizes.Count];
        algorithm.Arrange(_sizes, ClientScreenRect.Size, p_widgetPadding, rects);

        bool mismatch = false;
        _isLayingOut = true;
        try
        {
            for(int i = 0; i < _laidOutChildren.Count; i++)
                _laidOutChildren[i].SetLocalRect(rects[i], algorithm.SuppressChildAutoWidth, algorithm.SuppressChildAutoHeight);
            for(int i = 0; i < _laidOutChildren.Count; i++)
            {
                if(IsSignificantChange(_laidOutChildren[i].LocalRect, rects[i]))
                    mismatch = true;
            }
        }
        finally
        {
            _isLayingOut = false;
            _laidOutChildren.Clear();
        }

        if(!mismatch)
            _relayouts = 0;
        else if(++_relayouts < MaxRelayouts)
            SetNeedsLayout();
    }

    void OnChildAdded(object? sender, ChildEventArgs<TChild> e)
    {
        // An auto size that this layout overrides does not move the child, so its desired size is
        // followed here as well.
        e.Child.AutoSize.DesiredScreenWidthPotentiallyChanged += OnChildDesiredSizeChanged;
        e.Child.AutoSize.DesiredScreenHeightPotentiallyChanged += OnChildDesiredSizeChanged;
    }

    void OnChildRemoved(object? sender, ChildEventArgs<TChild> e)
    {
        e.Child.AutoSize.DesiredScreenWidthPotentiallyChanged -= OnChildDesiredSizeChanged;
        e.Child.AutoSize.DesiredScreenHeightPotentiallyChanged -= OnChildDesiredSizeChanged;
    }

    void OnChildDesiredSizeChanged(object? sender, EventArgs e)
    {
        InvalidateDesiredWidth();
        InvalidateDesiredHeight();
    }

    void OnChildOrderChanged(object? sender, EventArgs e) => SetNeedsLayout();

    void OnClientSizeChanged(object? sender, RectEventArgs e)
    {
        // Wrapping arrangements need more or less room at another width.
        InvalidateDesiredWidth();
        InvalidateDesiredHeight();
    }
}
