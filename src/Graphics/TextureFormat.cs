namespace Ixmeno.Graphics;

/// <summary>
/// Pixel layout of <see cref="TextureData"/>. Only uncompressed 4-byte texels exist, so every name
/// stands for the same layout: bytes B, G, R, A in memory, which read as one little-endian ARGB
/// uint.
/// </summary>
public enum TextureFormat
{
    None = 0,
    B8G8R8A8 = 0,
    ARGB = 0,
}
