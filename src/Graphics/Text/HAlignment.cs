namespace Ixmeno.Graphics.Text;

/// <summary>
/// Horizontal placement of text lines in their rectangle.
/// </summary>
public enum HAlignment
{
    Left,
    Center,
    Right,
}
