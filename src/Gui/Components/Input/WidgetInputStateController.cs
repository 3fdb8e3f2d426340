using Ixmeno.Events;
using Ixmeno.Gui.Components.Status;
using Ixmeno.Input;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Input;

/// <summary>
/// Works out the widget's input state from its activation, the mouse hovering and pressing it, and
/// its hotkey. A press that starts on the widget is held until the button is released, wherever
/// the mouse goes; the widget shows pressed only while the mouse is over it.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetInputStateController : WidgetComponent
{
    bool _isHovered;
    bool _isMousePressCaptured;
    InputState p_state = InputState.Inactive;

    /// <summary>
    /// Raised after State changed; the arguments hold the old and the new state.
    /// </summary>
    public event EventHandler<ValueChangedEventArgs<InputState>>? StateChanged;

    /// <summary>
    /// The button that presses the widget from the keyboard or a controller, or null for none.
    /// </summary>
    [Serialize(Optional = true)]
    public IInputButton? Hotkey { get; set; }

    public InputState State => p_state;

    public void CopySettingsFrom(WidgetInputStateController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        Hotkey = other.Hotkey;
    }

    protected override void OnComponentAttached(Widget widget)
    {
        // The inactive states are tracked too, so the widget is hooked for as long as the
        // component belongs to it and not only while it is active.
        widget.Activated += OnWidgetStatusChanged;
        widget.Deactivated += OnWidgetStatusChanged;
        widget.InputActivated += OnWidgetStatusChanged;
        widget.InputDeactivated += OnWidgetStatusChanged;
        ((IWidgetStatus)widget).SelfInputActivated += OnWidgetStatusChanged;
        ((IWidgetStatus)widget).SelfInputDeactivated += OnWidgetStatusChanged;
        widget.AfterFrameInput += OnAfterFrameInput;
        RefreshState();
    }

    protected override void OnComponentDetaching(Widget widget)
    {
        widget.Activated -= OnWidgetStatusChanged;
        widget.Deactivated -= OnWidgetStatusChanged;
        widget.InputActivated -= OnWidgetStatusChanged;
        widget.InputDeactivated -= OnWidgetStatusChanged;
        ((IWidgetStatus)widget).SelfInputActivated -= OnWidgetStatusChanged;
        ((IWidgetStatus)widget).SelfInputDeactivated -= OnWidgetStatusChanged;
        widget.AfterFrameInput -= OnAfterFrameInput;
        _isHovered = false;
        _isMousePressCaptured = false;
        SetState(InputState.Inactive);
    }

    protected override void OnComponentActivated() => RefreshState();

    protected override void OnComponentDeactivated()
    {
        _isHovered = false;
        _isMousePressCaptured = false;
        RefreshState();
    }

    protected internal override bool OnMouseEntered(ref bool childReacted) => OnMouseStayed(ref childReacted);

    /// <summary>
    /// The widget is hovered unless something in front of this component took the mouse; a press
    /// while hovered is captured. Taking the hover is reported as a reaction.
    /// </summary>
    protected internal override bool OnMouseStayed(ref bool childReacted)
    {
        _isHovered = !childReacted;
        if(_isHovered && App.Mouse.LeftButton.WasPressed)
            _isMousePressCaptured = true;
        RefreshState();
        return _isHovered;
    }

    protected internal override void OnMouseLeft()
    {
        _isHovered = false;
        RefreshState();
    }

    /// <summary>
    /// Runs once the mouse has been routed, so the state changes that make clicks come after the
    /// start of the frame's input, when the click flags of the last frame are cleared.
    /// </summary>
    void OnAfterFrameInput(object? sender, EventArgs e)
    {
        // Releasing the button ends the press wherever the mouse is; the hotkey is polled here
        // because it is not routed like the mouse.
        if(_isMousePressCaptured && !App.Mouse.LeftButton.IsDown)
            _isMousePressCaptured = false;
        RefreshState();
    }

    void OnWidgetStatusChanged(object? sender, EventArgs e) => RefreshState();

    void RefreshState()
    {
        Widget? widget = Widget;
        InputState state;
        if(widget == null)
            state = InputState.Inactive;
        else if(!widget.IsActive || !IsActive)
            state = widget.SelfInputActive ? InputState.Inactive : InputState.InactiveDisabled;
        else if(!widget.IsInputActive)
            state = InputState.Disabled;
        else if(Hotkey != null && Hotkey.IsDown)
            state = InputState.HotkeyPressed;
        else if(_isMousePressCaptured && _isHovered)
            state = InputState.Pressed;
        else if(_isHovered && !_isMousePressCaptured)
            state = InputState.Highlighted;
        else
            state = InputState.Normal;
        SetState(state);
    }

    void SetState(InputState state)
    {
        if(state != p_state)
        {
            InputState oldState = p_state;
            p_state = state;
            StateChanged?.Invoke(this, new ValueChangedEventArgs<InputState>(oldState, state));
        }
    }
}
