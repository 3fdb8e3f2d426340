namespace Ixmeno.Gui.Components.AutoSizing;

/// <summary>
/// Gives the size in UI units that something would like to have. The events say the size may have
/// changed; readers fetch it again.
/// </summary>
public interface IDesiredSizeProvider
{
    float DesiredScreenWidth { get; }
    float DesiredScreenHeight { get; }
    event EventHandler<EventArgs> DesiredScreenWidthPotentiallyChanged;
    event EventHandler<EventArgs> DesiredScreenHeightPotentiallyChanged;
}
