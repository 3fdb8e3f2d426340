using Ixmeno.Gui.Components.Focus;

namespace Ixmeno.Gui.Components.Toggles;

/// <summary>
/// On while a focus controller's focus matches the given state. It follows the controller from the
/// moment it is created, so its target is switched before handlers added later run.
/// </summary>
public class FocusStateToggle : IToggle
{
    readonly WidgetFocusController _controller;
    readonly bool _focused;
    bool _isOn;

    public event EventHandler<EventArgs>? Toggled;

    public FocusStateToggle(WidgetFocusController controller, bool focused)
    {
        if(controller == null)
            throw new ArgumentNullException(nameof(controller));
        _controller = controller;
        _focused = focused;
        _controller.Focused += OnFocusChanged;
        _controller.Defocused += OnFocusChanged;
        _isOn = _controller.IsFocused == _focused;
    }

    public bool IsOn => _isOn;

    void OnFocusChanged(object? sender, EventArgs e)
    {
        bool isOn = _controller.IsFocused == _focused;
        if(isOn != _isOn)
        {
            _isOn = isOn;
            Toggled?.Invoke(this, EventArgs.Empty);
        }
    }
}
