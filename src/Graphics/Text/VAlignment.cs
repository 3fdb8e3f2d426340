namespace Ixmeno.Graphics.Text;

/// <summary>
/// Vertical placement of text in its rectangle, or of a character within its line.
/// </summary>
public enum VAlignment
{
    Top,
    Center,
    Bottom,
}
