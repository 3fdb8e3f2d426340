namespace Ixmeno.Gui.Components.Toggles;

/// <summary>
/// A condition that is on or off and reports each change. Bound to a target through a widget's
/// ComponentToggles, it decides the target's SelfActive.
/// </summary>
public interface IToggle
{
    bool IsOn { get; }
    event EventHandler<EventArgs> Toggled;
}
