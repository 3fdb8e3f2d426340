/*
 * Turns a selection controller into a toggle that is on while IsSelected equals the wanted value,
 * so passing false gives a toggle that is on while unselected. It re-checks on each
 * SelectionChanged.
 */
using Ixmeno.Gui.Components.Selection;

namespace Ixmeno.Gui.Components.Toggles;

/// <summary>
/// On while a selection controller's selection matches the given state.
/// </summary>
public class SelectionStateToggle : IToggle
{
    readonly WidgetSelectionController _controller;
    readonly bool _selected;
    bool _isOn;

    public event EventHandler<EventArgs>? Toggled;

    public SelectionStateToggle(WidgetSelectionController controller, bool selected)
    {
        if(controller == null)
            throw new ArgumentNullException(nameof(controller));
        _controller = controller;
        _selected = selected;
        _controller.SelectionChanged += OnSelectionChanged;
        _isOn = _controller.IsSelected == _selected;
    }

    public bool IsOn => _isOn;

    void OnSelectionChanged(object? sender, EventArgs e)
    {
        bool isOn = _controller.IsSelected == _selected;
        // Comparing with the stored value means Toggled fires only on a real flip, not on every
        // SelectionChanged.
        if(isOn != _isOn)
        {
            _isOn = isOn;
            Toggled?.Invoke(this, EventArgs.Empty);
        }
    }
}
