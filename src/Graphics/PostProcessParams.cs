using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// Processing applied to loaded texture data by <see cref="TextureData.ApplyPostProcessParams"/>,
/// in this order: resize, colour key, transparent colour fix, alpha multiply, mip levels.
/// </summary>
public struct PostProcessParams
{
    /// <value>The number of mip levels to build from the top level; 0 builds the full chain.</value>
    public int MipLevels;

    /// <value>Pixels equal to this colour (all four channels) get an alpha of 0.</value>
    public IntColor ColorKey;

    /// <value>Whether the colour channels are multiplied by alpha (premultiplied alpha).</value>
    public bool MultiplyByAlpha;

    /// <value>Whether fully transparent pixels take the colour of the nearest visible pixel, so
    /// filtering does not bleed dark edges.</value>
    public bool FixTransparentColors;

    /// <value>Whether the pixels are normal vectors, which are renormalized in each mip level.</value>
    public bool IsNormalMap;

    /// <value>The size to resample the image to first, or null to keep it. A component of 0 or less
    /// follows the aspect ratio of the other.</value>
    public IntVector2? ResizeTo;

    /// <value>The compression to apply last.</value>
    public CompressionFormat Compression;
}
