namespace Ixmeno.Gui.Components.Toggles;

/// <summary>
/// Something a toggle can switch on and off: a widget or a widget component.
/// </summary>
public interface IToggleTarget
{
    bool SelfActive { get; set; }
}
