namespace Ixmeno.Graphics.Text;

using Ixmeno.Geometry;

/// <summary>
/// A source of glyphs: where each character lies in <see cref="Texture"/>, how big it is and how
/// characters are spaced, for any pixel size and style.
/// </summary>
public abstract class Font : IDisposable
{
    private static Font? s_default;

    /// <summary>
    /// Gets the renderer's built-in font, created from App.Graphics the first time it is read.
    /// </summary>
    public static Font Default => LazyInitializer.EnsureInitialized(ref s_default, () => App.Graphics.Fonts.CreateGeneric());

    /// <summary>
    /// Gets the texture that holds the rendered glyphs.
    /// </summary>
    public abstract Texture Texture { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Renders the characters ahead of their first use.
    /// </summary>
    public abstract void PreloadCharacters(IEnumerable<char> chars, int pixelSize, FontStyle style);

    /// <summary>
    /// Gets a character's glyph: its UV rect in <see cref="Texture"/> (padding included), its size
    /// without padding (the width is also its advance), the padding that font effects added and its
    /// offset from the top-left of its line box.
    /// </summary>
    public abstract void GetCharacterInfo(int pass, char c, out Rect uvRect, out IntVector2 baseSize, out GlyphPadding effectPadding, out IntVector2 offset, int pixelSize = 16, FontStyle style = FontStyle.Regular);

    /// <summary>
    /// Gets the extra advance between c1 and c2; c1 is null at the start of a line.
    /// </summary>
    public abstract int GetKerningValue(int pass, char? c1, char c2, int pixelSize = 16, FontStyle style = FontStyle.Regular);

    /// <summary>
    /// Gets the height of a line of text.
    /// </summary>
    public abstract int GetLineHeight(int pixelSize = 16, FontStyle style = FontStyle.Regular);

    /// <summary>
    /// Draws text with its top-left corner at loc, on one line per '\n'. With xmlFormatting the text
    /// may hold <see cref="TextBuilder"/> markup.
    /// </summary>
    public void DrawText(GraphicsManager gfx, string text, Vector2 loc, Color color, Color backColor, int fontSize, float scale = 1, FontStyle style = FontStyle.Regular, float zDepth = 0, bool xmlFormatting = false)
    {
        ArgumentNullException.ThrowIfNull(gfx);
        var builder = new TextBuilder(text, (IntVector2)loc)
        {
            Font = this,
            Color = color,
            BackgroundColor = backColor,
            FontSize = fontSize,
            FontScale = scale,
            FontStyle = style,
            ZDepth = zDepth,
            XmlFormatting = xmlFormatting,
        };
        builder.Draw(gfx);
    }
}
