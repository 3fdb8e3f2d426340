namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// Where an <see cref="InnerRectProvider"/> puts its inner rect inside the padded outer rect, and so
/// which part is left over as the remainder.
/// </summary>
public enum InnerRectMode
{
    /// <summary>
    /// The inner rect fills the padded rect; the remainder is the whole outer rect.
    /// </summary>
    Fill,
    /// <summary>
    /// Centred on both axes; the remainder is the whole outer rect.
    /// </summary>
    Center,
    /// <summary>
    /// At the left edge, centred vertically; the remainder is the part to its right.
    /// </summary>
    Left,
    Right,
    /// <summary>
    /// At the top edge, centred horizontally; the remainder is the part below it.
    /// </summary>
    Top,
    Bottom
}
