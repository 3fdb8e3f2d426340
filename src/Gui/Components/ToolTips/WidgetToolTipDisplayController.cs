using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Serialization;
using Ixmeno.Timing;

namespace Ixmeno.Gui.Components.ToolTips;

/// <summary>
/// Makes its widget a tooltip display: Delay after a source is set, the source's text is put into
/// the text target and the widget is shown beside the source, and clearing the source hides it
/// again.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetToolTipDisplayController : WidgetComponent
{
    readonly IModifiableTextProvider _textTarget;
    IToolTipSource? _source;
    Time _showTime;
    bool _isShowing;
    bool _isWatchingFrames;
    bool p_toggleWidgetActive;

    /// <summary>
    /// True to empty the text when the source is cleared; false keeps the last text, so the
    /// tooltip does not go blank while it is being hidden.
    /// </summary>
    [Serialize(Optional = true)]
    public bool ClearTextWhenSourceCleared { get; set; }

    /// <summary>
    /// True to keep the widget switched off while no tooltip is shown.
    /// </summary>
    [Serialize(Optional = true)]
    public bool ToggleWidgetActive
    {
        get => p_toggleWidgetActive;
        set
        {
            p_toggleWidgetActive = value;
            if(value && Widget != null)
                Widget.SelfActive = _isShowing;
        }
    }

    /// <summary>
    /// True to place the widget beside the source while its tooltip is shown.
    /// </summary>
    [Serialize(Optional = true)]
    public bool AutoPosition { get; set; }

    /// <summary>
    /// True to bring the widget in front of the others when a tooltip is shown.
    /// </summary>
    [Serialize(Optional = true)]
    public bool AutoRaise { get; set; }

    /// <summary>
    /// The corner of the source's rect the tooltip is placed at.
    /// </summary>
    [Serialize(Optional = true)]
    public Corner SourceCorner { get; set; }

    /// <summary>
    /// The corner of the tooltip that is placed at the source's corner.
    /// </summary>
    [Serialize(Optional = true)]
    public Corner ToolTipCorner { get; set; }

    /// <summary>
    /// The room the tooltip would like on the side it extends to (at most its own size). With less
    /// room there and more on the other side, it is placed on the other side of the source.
    /// </summary>
    [Serialize(Optional = true)]
    public float PreferredHorizontalSpace { get; set; }

    /// <inheritdoc cref="PreferredHorizontalSpace"/>
    [Serialize(Optional = true)]
    public float PreferredVerticalSpace { get; set; }

    /// <summary>
    /// How long after a source is set its tooltip is shown.
    /// </summary>
    [Serialize(Optional = true)]
    public Time Delay { get; set; }

    /// <summary>
    /// Added to the tooltip's place; mirrored along with the corners when the tooltip moves to the
    /// other side of the source.
    /// </summary>
    [Serialize(Optional = true)]
    public Vector2 PositionOffset { get; set; }

    /// <param name="textTarget">Receives the text of the shown tooltip.</param>
    public WidgetToolTipDisplayController(IModifiableTextProvider textTarget)
    {
        if(textTarget == null)
            throw new ArgumentNullException(nameof(textTarget));
        _textTarget = textTarget;
    }

    public void CopySettingsFrom(WidgetToolTipDisplayController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        ClearTextWhenSourceCleared = other.ClearTextWhenSourceCleared;
        ToggleWidgetActive = other.ToggleWidgetActive;
        AutoPosition = other.AutoPosition;
        AutoRaise = other.AutoRaise;
        SourceCorner = other.SourceCorner;
        ToolTipCorner = other.ToolTipCorner;
        PreferredHorizontalSpace = other.PreferredHorizontalSpace;
        PreferredVerticalSpace = other.PreferredVerticalSpace;
        Delay = other.Delay;
        PositionOffset = other.PositionOffset;
    }

    /// <summary>
    /// Shows the source's tooltip once Delay has passed, replacing the one shown.
    /// </summary>
    public void SetToolTipSource(IToolTipSource source)
    {
        if(source == null)
            throw new ArgumentNullException(nameof(source));
        _source = source;
        _showTime = App.Clock.Time + Delay;
        if(_isShowing)
            Hide();
        WatchFrames(true);
    }

    /// <summary>
    /// Hides the tooltip if currentSource is still the one set; a source that was replaced
    /// meanwhile clears nothing.
    /// </summary>
    public void ClearToolTipSource(IToolTipSource currentSource)
    {
        if(currentSource == null || currentSource != _source)
            return;
        _source = null;
        WatchFrames(false);
        Hide();
        if(ClearTextWhenSourceCleared)
            _textTarget.Text = "";
    }

    protected override void OnComponentAttached(Widget widget)
    {
        if(ToggleWidgetActive)
            widget.SelfActive = _isShowing;
        if(_isWatchingFrames)
            widget.BeforeFrameDraw += OnBeforeFrameDraw;
    }

    protected override void OnComponentDetaching(Widget widget)
    {
        if(_isWatchingFrames)
            widget.BeforeFrameDraw -= OnBeforeFrameDraw;
    }

    /// <summary>
    /// The frames are watched while a source is set, also while the widget is switched off.
    /// </summary>
    void WatchFrames(bool watch)
    {
        if(watch == _isWatchingFrames)
            return;
        _isWatchingFrames = watch;
        if(Widget == null)
            return;
        if(watch)
            Widget.BeforeFrameDraw += OnBeforeFrameDraw;
        else
            Widget.BeforeFrameDraw -= OnBeforeFrameDraw;
    }

    void OnBeforeFrameDraw(object? sender, EventArgs e)
    {
        if(_source == null)
            return;
        if(!_isShowing)
        {
            if(App.Clock.Time < _showTime)
                return;
            Show(_source);
        }
        // Placed every frame while shown, so the tooltip follows the source and its own size.
        if(AutoPosition)
            UpdatePosition(_source);
    }

    void Show(IToolTipSource source)
    {
        _isShowing = true;
        _textTarget.Text = source.ToolTipText;
        if(ToggleWidgetActive)
            Widget!.SelfActive = true;
        if(AutoRaise)
            WidgetRaiseController.RaiseToFront(Widget!);
    }

    void Hide()
    {
        _isShowing = false;
        if(ToggleWidgetActive && Widget != null)
            Widget.SelfActive = false;
    }

    void UpdatePosition(IToolTipSource source)
    {
        Widget widget = Widget!;
        Rect sourceRect = source.ScreenRect;
        Rect bounds = Root!.RectProvider.ScreenRect;
        Vector2 size = widget.ScreenRect.Size;
        Corner sourceCorner = SourceCorner;
        Corner toolTipCorner = ToolTipCorner;
        Vector2 offset = PositionOffset;

        // The tooltip extends away from its own corner: right from a left corner, down from a top
        // corner.
        bool extendsRight = toolTipCorner is Corner.TopLeft or Corner.BottomLeft;
        float x = GetCornerPoint(sourceRect, sourceCorner).X + offset.X;
        float mirroredX = GetCornerPoint(sourceRect, MirrorHorizontally(sourceCorner)).X - offset.X;
        float room = extendsRight ? bounds.Right - x : x - bounds.Left;
        float otherRoom = extendsRight ? mirroredX - bounds.Left : bounds.Right - mirroredX;
        if(room < MathF.Min(PreferredHorizontalSpace, size.X) && otherRoom > room)
        {
            sourceCorner = MirrorHorizontally(sourceCorner);
            toolTipCorner = MirrorHorizontally(toolTipCorner);
            offset.X = -offset.X;
        }

        bool extendsDown = toolTipCorner is Corner.TopLeft or Corner.TopRight;
        float y = GetCornerPoint(sourceRect, sourceCorner).Y + offset.Y;
        float mirroredY = GetCornerPoint(sourceRect, MirrorVertically(sourceCorner)).Y - offset.Y;
        room = extendsDown ? bounds.Bottom - y : y - bounds.Top;
        otherRoom = extendsDown ? mirroredY - bounds.Top : bounds.Bottom - mirroredY;
        if(room < MathF.Min(PreferredVerticalSpace, size.Y) && otherRoom > room)
        {
            sourceCorner = MirrorVertically(sourceCorner);
            toolTipCorner = MirrorVertically(toolTipCorner);
            offset.Y = -offset.Y;
        }

        Vector2 anchor = GetCornerPoint(sourceRect, sourceCorner) + offset;
        Vector2 topLeft = anchor - (GetCornerPoint(new Rect(Vector2.Zero, size), toolTipCorner));
        // Moved through its own offsets, so this works whatever the widget's anchors are.
        widget.Location += topLeft - widget.ScreenRect.Location;
    }

    static Vector2 GetCornerPoint(Rect rect, Corner corner) => corner switch
    {
        Corner.TopRight => new Vector2(rect.Right, rect.Top),
        Corner.BottomLeft => new Vector2(rect.Left, rect.Bottom),
        Corner.BottomRight => new Vector2(rect.Right, rect.Bottom),
        _ => new Vector2(rect.Left, rect.Top)
    };

    static Corner MirrorHorizontally(Corner corner) => corner switch
    {
        Corner.TopLeft => Corner.TopRight,
        Corner.TopRight => Corner.TopLeft,
        Corner.BottomLeft => Corner.BottomRight,
        _ => Corner.BottomLeft
    };

    static Corner MirrorVertically(Corner corner) => corner switch
    {
        Corner.TopLeft => Corner.BottomLeft,
        Corner.BottomLeft => Corner.TopLeft,
        Corner.TopRight => Corner.BottomRight,
        _ => Corner.TopRight
    };
}
