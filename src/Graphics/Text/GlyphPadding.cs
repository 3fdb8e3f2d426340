using Ixmeno.Geometry;

namespace Ixmeno.Graphics.Text;

/// <summary>
/// Extra texels around a glyph, on each side, that a font effect draws into.
/// </summary>
public struct GlyphPadding
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;

    /// <summary>
    /// The same padding on every side.
    /// </summary>
    public GlyphPadding(int all)
    {
        Left = all;
        Top = all;
        Right = all;
        Bottom = all;
    }

    /// <summary>
    /// Grows the rectangle by the padding on each side.
    /// </summary>
    public readonly IntRect ExtendRect(IntRect rect)
    {
        return new IntRect(rect.X - Left, rect.Y - Top, rect.Width + Left + Right, rect.Height + Top + Bottom);
    }
}
