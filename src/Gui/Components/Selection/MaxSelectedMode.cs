namespace Ixmeno.Gui.Components.Selection;

/// <summary>
/// How many widgets a selection manager lets be selected at once.
/// </summary>
public enum MaxSelectedMode
{
    /// <summary>Any number of widgets can be selected.</summary>
    Unlimited,
    /// <summary>One widget at a time: selecting another deselects the previous one.</summary>
    DeselectPrevious
}
