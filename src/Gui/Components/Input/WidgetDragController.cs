using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Input;

/// <summary>
/// Moves a target widget with the mouse while the widget this component belongs to (such as a
/// title bar) is dragged: a press on it starts the drag, and releasing the button ends it.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetDragController : WidgetComponent
{
    readonly Widget _target;
    Vector2 _startMouseLocation;
    Vector2 _startTargetLocation;
    bool _isDragging;

    /// <param name="target">The widget that is moved.</param>
    public WidgetDragController(Widget target)
    {
        if(target == null)
            throw new ArgumentNullException(nameof(target));
        _target = target;
    }

    public void CopySettingsFrom(WidgetDragController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
    }

    protected override void OnComponentDeactivated() => StopDragging();

    protected internal override bool OnMouseEntered(ref bool childReacted) => OnMouseStayed(ref childReacted);

    /// <summary>
    /// A press that nothing in front took starts the drag.
    /// </summary>
    protected internal override bool OnMouseStayed(ref bool childReacted)
    {
        if(!childReacted && !_isDragging && App.Mouse.LeftButton.WasPressed)
        {
            _isDragging = true;
            _startMouseLocation = Root!.UIMouseLocation;
            _startTargetLocation = _target.Location;
            Widget!.AfterFrameInput += OnAfterFrameInput;
        }
        return _isDragging;
    }

    void OnAfterFrameInput(object? sender, EventArgs e)
    {
        if(!App.Mouse.LeftButton.IsDown)
        {
            StopDragging();
            return;
        }
        // Worked from the start of the drag, so the target follows the mouse without drifting.
        _target.Location = _startTargetLocation + (Root!.UIMouseLocation - _startMouseLocation);
    }

    void StopDragging()
    {
        if(_isDragging)
        {
            _isDragging = false;
            Widget!.AfterFrameInput -= OnAfterFrameInput;
        }
    }
}
