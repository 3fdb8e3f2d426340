namespace Ixmeno.Gui.Components.AutoSizing;

/// <summary>
/// How a <see cref="DesiredSizeMultiProvider"/> combines its providers' sizes.
/// </summary>
public enum DesiredSizeMultiOperation
{
    /// <summary>
    /// The sizes are summed, e.g. a frame's borders plus the text inside it.
    /// </summary>
    Add,
    /// <summary>
    /// The largest size wins, e.g. the text of whichever button state is widest.
    /// </summary>
    Max
}
