using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics.Text;

/// <summary>
/// Changes the pixels of each rendered glyph, for example to add an outline. Written to object
/// text with its type name, since the concrete effects are [SerialDerivedType]s.
/// </summary>
[SerialBaseType]
public interface IFontEffect
{
    /// <summary>
    /// Gets the room the effect needs around a glyph of the font size.
    /// </summary>
    GlyphPadding GetExtraGlyphPadding(int fontSize);

    /// <summary>
    /// Draws the effect into the glyph's texels; baseGlyphRect is the glyph without padding.
    /// </summary>
    void ApplyEffect(TextureData data, int fontSize, IntRect baseGlyphRect, GlyphPadding padding);
}
