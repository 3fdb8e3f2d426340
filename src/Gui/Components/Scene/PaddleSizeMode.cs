namespace Ixmeno.Gui.Components.Scene;

/// <summary>
/// How long a scroll bar paddle is.
/// </summary>
public enum PaddleSizeMode
{
    /// <summary>
    /// A set number of UI units.
    /// </summary>
    FixedPixel,
    /// <summary>
    /// The share of the track that the visible part has of the whole scrollable range.
    /// </summary>
    DynamicValue
}
