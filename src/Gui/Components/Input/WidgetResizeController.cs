using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Input;

/// <summary>
/// Resizes the widget by dragging its edges and corners: a press within a few units inside an edge
/// starts dragging that edge, and releasing the button ends it. The widget never gets smaller than
/// MinSize. Put it after the widget's children components, so that it gets the mouse first.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetResizeController : WidgetComponent
{
    /// <summary>
    /// How far inside the widget's rect an edge can be grabbed.
    /// </summary>
    const float EdgeThickness = 4;

    bool _dragLeft, _dragTop, _dragRight, _dragBottom;
    Vector2 _startMouseLocation;
    Rect _startScreenRect;
    bool _isDragging;

    /// <summary>
    /// Raised when an edge drag ends.
    /// </summary>
    public event EventHandler<EventArgs>? EdgeDragEnded;

    /// <summary>
    /// The smallest size, in UI units, dragging may leave the widget with.
    /// </summary>
    [Serialize(Optional = true)]
    public Vector2 MinSize { get; set; }

    public void CopySettingsFrom(WidgetResizeController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        MinSize = other.MinSize;
    }

    protected override void OnComponentDeactivated() => StopDragging();

    protected internal override bool OnMouseEntered(ref bool childReacted) => OnMouseStayed(ref childReacted);

    /// <summary>
    /// Takes the mouse while it is over an edge, so the children below the edge do not get it.
    /// </summary>
    protected internal override bool OnMouseStayed(ref bool childReacted)
    {
        if(_isDragging)
            return true;
        if(childReacted)
            return false;
        Rect rect = Widget!.ScreenRect;
        Vector2 mouse = Root!.UIMouseLocation;
        bool left = mouse.X < rect.Left + EdgeThickness;
        bool top = mouse.Y < rect.Top + EdgeThickness;
        bool right = mouse.X > rect.Right - EdgeThickness;
        bool bottom = mouse.Y > rect.Bottom - EdgeThickness;
        if(!(left || top || right || bottom))
            return false;
        if(App.Mouse.LeftButton.WasPressed)
        {
            // On a widget narrower than two edges the nearer one wins.
            _dragLeft = left && !(right && mouse.X - rect.Left > rect.Right - mouse.X);
            _dragRight = right && !_dragLeft;
            _dragTop = top && !(bottom && mouse.Y - rect.Top > rect.Bottom - mouse.Y);
            _dragBottom = bottom && !_dragTop;
            _startMouseLocation = mouse;
            _startScreenRect = rect;
            _isDragging = true;
            Widget.AfterFrameInput += OnAfterFrameInput;
        }
        return true;
    }

    void OnAfterFrameInput(object? sender, EventArgs e)
    {
        if(!App.Mouse.LeftButton.IsDown)
        {
            StopDragging();
            return;
        }

        Vector2 delta = Root!.UIMouseLocation - _startMouseLocation;
        float left = _startScreenRect.Left, top = _startScreenRect.Top;
        float right = _startScreenRect.Right, bottom = _startScreenRect.Bottom;
        // A dragged edge stops where the size would fall below MinSize; the opposite edge stays.
        if(_dragLeft)
            left = MathF.Min(left + delta.X, right - MinSize.X);
        if(_dragRight)
            right = MathF.Max(right + delta.X, left + MinSize.X);
        if(_dragTop)
            top = MathF.Min(top + delta.Y, bottom - MinSize.Y);
        if(_dragBottom)
            bottom = MathF.Max(bottom + delta.Y, top + MinSize.Y);

        // The change is applied to the widget's own offsets, so it works whatever its anchors are.
        Widget widget = Widget!;
        Rect current = widget.ScreenRect;
        Rect target = Rect.FromEdges(left, top, right, bottom);
        widget.Rect = new Rect(widget.Rect.X + target.X - current.X, widget.Rect.Y + target.Y - current.Y,
            widget.Rect.Width + target.Width - current.Width, widget.Rect.Height + target.Height - current.Height);
    }

    void StopDragging()
    {
        if(_isDragging)
        {
            _isDragging = false;
            Widget!.AfterFrameInput -= OnAfterFrameInput;
            EdgeDragEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
