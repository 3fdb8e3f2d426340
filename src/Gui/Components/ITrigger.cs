namespace Ixmeno.Gui.Components;

/// <summary>
/// Something that fires, such as a clicked button.
/// </summary>
public interface ITrigger
{
    event EventHandler<EventArgs> Triggered;
}
