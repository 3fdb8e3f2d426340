namespace Ixmeno.Graphics.Text;

/// <summary>
/// What text does with lines wider than its rectangle.
/// </summary>
public enum OversizeMode
{
    /// <summary>Lines run past the rectangle.</summary>
    None,
    /// <summary>Lines break at the last whitespace that fits, or inside a word.</summary>
    Wrap,
    /// <summary>Lines are cut and end with the ellipsis text.</summary>
    Ellipses,
    /// <summary>Lines run on, and drawing is clipped to the rectangle.</summary>
    Clip,
}
