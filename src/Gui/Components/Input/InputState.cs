namespace Ixmeno.Gui.Components.Input;

/// <summary>
/// The state a widget is in for the mouse and its hotkey. A widget is in exactly one state at a
/// time; the flags let toggles name several states at once.
/// </summary>
[Flags]
public enum InputState
{
    /// <summary>Active and taking input, but neither hovered nor pressed.</summary>
    Normal = 1,
    /// <summary>The mouse is over the widget.</summary>
    Highlighted = 2,
    /// <summary>The mouse was pressed on the widget and is over it.</summary>
    Pressed = 4,
    /// <summary>The widget's hotkey is held.</summary>
    HotkeyPressed = 8,
    /// <summary>Active, but its input is switched off.</summary>
    Disabled = 16,
    /// <summary>Not active; its input would be on.</summary>
    Inactive = 32,
    /// <summary>Not active, and its input is switched off.</summary>
    InactiveDisabled = 64
}
