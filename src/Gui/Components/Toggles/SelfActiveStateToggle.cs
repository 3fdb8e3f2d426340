/*
 * Turns a widget's SelfActive flag into a toggle that is on while the flag equals the wanted
 * value. Both the activation and deactivation events lead to the same re-check.
 */
using Ixmeno.Gui.Components.Status;

namespace Ixmeno.Gui.Components.Toggles;

/// <summary>
/// On while a widget's own SelfActive matches the given state.
/// </summary>
public class SelfActiveStateToggle : IToggle
{
    readonly Widget _widget;
    readonly bool _active;
    bool _isOn;

    public event EventHandler<EventArgs>? Toggled;

    public SelfActiveStateToggle(Widget widget, bool active)
    {
        if(widget == null)
            throw new ArgumentNullException(nameof(widget));
        _widget = widget;
        _active = active;
        // The events are reached through the IWidgetStatus view of the widget.
        IWidgetStatus status = _widget;
        status.SelfActivated += OnSelfActiveChanged;
        status.SelfDeactivated += OnSelfActiveChanged;
        // The starting value is read here, so IsOn is correct before any event arrives.
        _isOn = _widget.SelfActive == _active;
    }

    public bool IsOn => _isOn;

    void OnSelfActiveChanged(object? sender, EventArgs e)
    {
        bool isOn = _widget.SelfActive == _active;
        if(isOn != _isOn)
        {
            _isOn = isOn;
            Toggled?.Invoke(this, EventArgs.Empty);
        }
    }
}
