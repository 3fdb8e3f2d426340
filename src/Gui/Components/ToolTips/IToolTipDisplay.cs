namespace Ixmeno.Gui.Components.ToolTips;

/// <summary>
/// Shows the tooltip of one source at a time.
/// </summary>
public interface IToolTipDisplay
{
    /// <summary>
    /// Starts showing the source's tooltip in place of any other.
    /// </summary>
    void SetToolTipSource(IToolTipSource source);

    /// <summary>
    /// Stops showing the tooltip, if it is still the given source's.
    /// </summary>
    void ClearToolTipSource(IToolTipSource currentSource);
}
