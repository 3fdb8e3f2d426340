using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// Keeps its widget next to a target rect: the widget's SourceCorner goes on the target's
/// TargetCorner. Where the root leaves less room on that side than the widget wants (its size, at
/// most the preferred space), and more on the other, the widget goes to the other side instead.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetRelativeRectController : WidgetComponent
{
    readonly IRectProvider _targetRectProvider;
    IRectProvider? _boundsProvider;
    Corner p_sourceCorner;
    Corner p_targetCorner;
    bool p_restrictAutoSizeBounds;
    float p_preferredHorizontalSpace;
    float p_preferredVerticalSpace;

    public WidgetRelativeRectController(IRectProvider targetRectProvider)
    {
        if(targetRectProvider == null)
            throw new ArgumentNullException(nameof(targetRectProvider));
        _targetRectProvider = targetRectProvider;
    }

    /// <summary>
    /// The corner of the widget placed on the target.
    /// </summary>
    [Serialize(Optional = true)]
    public Corner SourceCorner
    {
        get => p_sourceCorner;
        set
        {
            p_sourceCorner = value;
            Refresh();
        }
    }

    /// <summary>
    /// The corner of the target rect the widget is placed on.
    /// </summary>
    [Serialize(Optional = true)]
    public Corner TargetCorner
    {
        get => p_targetCorner;
        set
        {
            p_targetCorner = value;
            Refresh();
        }
    }

    /// <summary>
    /// Moves the widget back inside the root's bounds where its size would take it out, and keeps
    /// its auto size within them.
    /// </summary>
    [Serialize(Optional = true)]
    public bool RestrictAutoSizeBounds
    {
        get => p_restrictAutoSizeBounds;
        set
        {
            p_restrictAutoSizeBounds = value;
            Refresh();
        }
    }

    [Serialize(Optional = true)]
    public float PreferredHorizontalSpace
    {
        get => p_preferredHorizontalSpace;
        set
        {
            p_preferredHorizontalSpace = value;
            Refresh();
        }
    }

    [Serialize(Optional = true)]
    public float PreferredVerticalSpace
    {
        get => p_preferredVerticalSpace;
        set
        {
            p_preferredVerticalSpace = value;
            Refresh();
        }
    }

    public void CopySettingsFrom(WidgetRelativeRectController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        SourceCorner = other.SourceCorner;
        TargetCorner = other.TargetCorner;
        RestrictAutoSizeBounds = other.RestrictAutoSizeBounds;
        PreferredHorizontalSpace = other.PreferredHorizontalSpace;
        PreferredVerticalSpace = other.PreferredVerticalSpace;
    }

    protected override void OnComponentActivated()
    {
        _targetRectProvider.ScreenRectChanged += OnRectChanged;
        Widget!.LocalRectSizeChanged += OnRectChanged;
        _boundsProvider = Root?.RectProvider;
        if(_boundsProvider != null)
            _boundsProvider.ScreenRectChanged += OnRectChanged;
        Refresh();
    }

    protected override void OnComponentDeactivated()
    {
        _targetRectProvider.ScreenRectChanged -= OnRectChanged;
        Widget!.LocalRectSizeChanged -= OnRectChanged;
        if(_boundsProvider != null)
            _boundsProvider.ScreenRectChanged -= OnRectChanged;
        _boundsProvider = null;
    }

    void OnRectChanged(object? sender, RectEventArgs e) => Refresh();

    void Refresh()
    {
        if(!IsActive)
            return;
        Widget widget = Widget!;
        Rect target = _targetRectProvider.ScreenRect;
        Rect? bounds = _boundsProvider?.ScreenRect;
        // The auto size is kept within the bounds too, so e.g. a menu taller than them scrolls.
        widget.AutoSize.BoundsLimit = p_restrictAutoSizeBounds && bounds.HasValue ? bounds.Value.Size : new Vector2(float.MaxValue, float.MaxValue);
        Rect self = widget.ScreenRect;

        bool sourceLeft = p_sourceCorner == Corner.TopLeft || p_sourceCorner == Corner.BottomLeft;
        bool targetLeft = p_targetCorner == Corner.TopLeft || p_targetCorner == Corner.BottomLeft;
        bool sourceTop = p_sourceCorner == Corner.TopLeft || p_sourceCorner == Corner.TopRight;
        bool targetTop = p_targetCorner == Corner.TopLeft || p_targetCorner == Corner.TopRight;

        if(bounds.HasValue)
        {
            // Mirroring both corners puts the widget on the other side of the target.
            if(ShouldFlip(sourceLeft, targetLeft ? target.Left : target.Right, !targetLeft ? target.Left : target.Right,
                          bounds.Value.Left, bounds.Value.Right, Mathx.Min(p_preferredHorizontalSpace, self.Width)))
            {
                sourceLeft = !sourceLeft;
                targetLeft = !targetLeft;
            }
            if(ShouldFlip(sourceTop, targetTop ? target.Top : target.Bottom, !targetTop ? target.Top : target.Bottom,
                          bounds.Value.Top, bounds.Value.Bottom, Mathx.Min(p_preferredVerticalSpace, self.Height)))
            {
                sourceTop = !sourceTop;
                targetTop = !targetTop;
            }
        }

        float anchorX = targetLeft ? target.Left : target.Right;
        float anchorY = targetTop ? target.Top : target.Bottom;
        float x = sourceLeft ? anchorX : anchorX - self.Width;
        float y = sourceTop ? anchorY : anchorY - self.Height;
        if(p_restrictAutoSizeBounds && bounds.HasValue)
        {
            x = Mathx.Max(Mathx.Min(x, bounds.Value.Right - self.Width), bounds.Value.Left);
            y = Mathx.Max(Mathx.Min(y, bounds.Value.Bottom - self.Height), bounds.Value.Top);
        }

        // The widget's local rect sits at the same offset from its screen rect as its parent's
        // origin, so the move can be made in local terms.
        Rect local = widget.LocalRect;
        local.X += x - self.X;
        local.Y += y - self.Y;
        widget.SetLocalRect(local, false, false);
    }

    /// <summary>
    /// True when the widget, growing away from the anchor towards one bound, has less room than it
    /// needs while the mirrored placement has more.
    /// </summary>
    static bool ShouldFlip(bool growsTowardsMax, float anchor, float mirroredAnchor, float min, float max, float needed)
    {
        float space = growsTowardsMax ? max - anchor : anchor - min;
        if(space >= needed)
            return false;
        float mirroredSpace = growsTowardsMax ? mirroredAnchor - min : max - mirroredAnchor;
        return mirroredSpace > space;
    }
}
