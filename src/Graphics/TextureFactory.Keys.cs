/*
 * Lists the settings a texture can be described with, and decides when two texture keys name the
 * same texture. TextureSurrogate carries every setting, while TextureKey equality compares only
 * the path, color key, transparency and alpha flags, compression, performance mode and resize.
 */
using Ixmeno.Geometry;
using Ixmeno.IO;

namespace Ixmeno.Graphics;

public abstract partial class TextureFactory
{
    /// <summary>
    /// Names the fields of a texture's object-text group form.
    /// </summary>
    private class TextureSurrogate
    {
        public AbsolutePath? File;
        public int MipLevels;
        public IntColor ColorKey;
        public bool FixTransparentColors;
        public bool MultiplyByAlpha;
        public CompressionFormat Compression;
        public TextureSampleMode SampleMode;
        public TextureUVMode UVMode;
        public TextureUVMode UMode;
        public TextureUVMode VMode;
        public PerformanceMode PerformanceMode;
        public IntVector2? Resize;
    }

    private readonly partial struct TextureKey
    {
        public bool Equals(TextureKey other)
        {
            // The static object.Equals treats two null paths as equal. Nullable.Equals matches two
            // absent resizes, but never an absent one with a present one.
            return Equals(_filePath, other._filePath) && _colorKey == other._colorKey &&
                   _fixTransparentColors == other._fixTransparentColors && _multiplyByAlpha == other._multiplyByAlpha &&
                   _compression == other._compression && _performanceMode == other._performanceMode &&
                   Nullable.Equals(_resize, other._resize);
        }
    }
}
