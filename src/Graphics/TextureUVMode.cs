namespace Ixmeno.Graphics;

/// <summary>
/// What sampling does with UV coordinates outside 0..1. Clamp is the default.
/// </summary>
public enum TextureUVMode
{
    Clamp,
    Wrap,
    Mirror,
}
