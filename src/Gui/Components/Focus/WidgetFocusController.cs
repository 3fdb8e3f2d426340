using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Focus;

/// <summary>
/// Gives a widget focus through a <see cref="FocusedWidgetManager"/>, which lets one of its
/// controllers have the focus at a time. The focus can be requested while the component is
/// inactive; a focused component that becomes inactive gives the focus up.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public abstract class WidgetFocusController : WidgetComponent
{
    readonly FocusedWidgetManager _manager;

    public event EventHandler<EventArgs>? Focused;
    public event EventHandler<EventArgs>? Defocused;

    protected WidgetFocusController(FocusedWidgetManager manager)
    {
        if(manager == null)
            throw new ArgumentNullException(nameof(manager));
        _manager = manager;
    }

    public bool IsFocused => _manager.FocusedController == this;

    public void RequestFocus() => _manager.SetFocusedController(this);

    /// <summary>
    /// Gives the focus up if this controller has it; otherwise does nothing.
    /// </summary>
    public void RelinquishFocus()
    {
        if(IsFocused)
            _manager.SetFocusedController(null);
    }

    protected override void OnComponentDeactivated() => RelinquishFocus();

    internal void RaiseFocused() => Focused?.Invoke(this, EventArgs.Empty);

    internal void RaiseDefocused() => Defocused?.Invoke(this, EventArgs.Empty);
}
