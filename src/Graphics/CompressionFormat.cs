namespace Ixmeno.Graphics;

/// <summary>
/// Block compression applied to texture data. No encoder exists, so textures stay uncompressed.
/// </summary>
public enum CompressionFormat
{
    None,
}
