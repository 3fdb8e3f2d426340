namespace Ixmeno.Graphics;

/// <summary>
/// How texels are filtered when a texture is sampled. Linear is the default.
/// </summary>
public enum TextureSampleMode
{
    Linear,
    Point,
}
