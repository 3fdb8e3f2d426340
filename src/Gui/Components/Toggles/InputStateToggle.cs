/*
 * Turns an input state controller's state into a toggle that is on while the current state shares
 * any flag with the given set. It raises Toggled only when that answer changes.
 */
using Ixmeno.Gui.Components.Input;

namespace Ixmeno.Gui.Components.Toggles;

/// <summary>
/// On while an input state controller is in one of the given states.
/// </summary>
public class InputStateToggle : IToggle
{
    readonly WidgetInputStateController _controller;
    readonly InputState _states;
    bool _isOn;

    public event EventHandler<EventArgs>? Toggled;

    public InputStateToggle(WidgetInputStateController controller, InputState states)
    {
        if(controller == null)
            throw new ArgumentNullException(nameof(controller));
        _controller = controller;
        _states = states;
        _controller.StateChanged += OnStateChanged;
        _isOn = Evaluate();
    }

    public bool IsOn => _isOn;

    /// <summary>
    /// Any overlap is enough: states 0b011 against a state of 0b010 give a nonzero mask, so the
    /// toggle is on. Zero states never turn on.
    /// </summary>
    bool Evaluate() => (_controller.State & _states) != 0;

    void OnStateChanged(object? sender, EventArgs e)
    {
        bool isOn = Evaluate();
        if(isOn != _isOn)
        {
            _isOn = isOn;
            Toggled?.Invoke(this, EventArgs.Empty);
        }
    }
}
