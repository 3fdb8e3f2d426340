using Ixmeno.Serialization;
using Ixmeno.Windows;

namespace Ixmeno.Gui.Components.Input;

/// <summary>
/// Shows a cursor of its own while the widget is highlighted or pressed. The root clears its cursor
/// at the start of every input pass, so the cursor is set again after each one.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetInputStateCursors : WidgetComponent
{
    readonly WidgetInputStateController _stateController;

    /// <summary>
    /// Shown while the widget is highlighted; null leaves the cursor alone.
    /// </summary>
    public Cursor? HighlightedCursor { get; set; }

    /// <summary>
    /// Shown while the widget is pressed with the mouse; null leaves the cursor alone.
    /// </summary>
    public Cursor? PressedCursor { get; set; }

    public WidgetInputStateCursors(WidgetInputStateController stateController)
    {
        if(stateController == null)
            throw new ArgumentNullException(nameof(stateController));
        _stateController = stateController;
    }

    public void CopySettingsFrom(WidgetInputStateCursors other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        HighlightedCursor = other.HighlightedCursor;
        PressedCursor = other.PressedCursor;
    }

    protected override void OnComponentActivated() => Widget!.AfterFrameInput += OnAfterFrameInput;

    protected override void OnComponentDeactivated() => Widget!.AfterFrameInput -= OnAfterFrameInput;

    void OnAfterFrameInput(object? sender, EventArgs e)
    {
        Cursor? cursor = _stateController.State switch
        {
            InputState.Highlighted => HighlightedCursor,
            InputState.Pressed => PressedCursor,
            _ => null
        };
        if(cursor != null)
            Root!.Cursor = cursor;
    }
}
