namespace Ixmeno.Gui;

/// <summary>
/// When a scroll box shows one of its scroll bars.
/// </summary>
public enum ScrollBarShowMode
{
    /// <summary>
    /// Only while the contents overflow the view on that axis.
    /// </summary>
    WhenNeeded,
    Never,
    Always
}
