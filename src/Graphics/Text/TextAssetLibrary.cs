/*
 * Holds process-wide registries of fonts and images, looked up by name. Each dictionary is locked
 * on itself, so adds and lookups from several threads are serialized. A null font or sprite is
 * rejected up front, and Dictionary.Add throws on a name already present.
 */
namespace Ixmeno.Graphics.Text;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

public static class TextAssetLibrary
{
    private static readonly Dictionary<string, Font> _fonts = new();
    /// <summary>
    /// The proportional-size flag is stored beside the sprite exactly as given and handed back with
    /// it.
    /// </summary>
    private static readonly Dictionary<string, (ISprite Sprite, bool ProportionalSize)> _images = new();

    public static void AddFont(string name, Font font)
    {
        if (font is null)
        {
            throw new ArgumentNullException(nameof(font));
        }

        lock (_fonts)
        {
            _fonts.Add(name, font);
        }
    }

    public static bool TryGetFont(string name, [MaybeNullWhen(false)] out Font font)
    {
        lock (_fonts)
        {
            return _fonts.TryGetValue(name, out font);
        }
    }

    public static void AddImage(string name, ISprite sprite, bool proportionalSize)
    {
        if (sprite is null)
        {
            throw new ArgumentNullException(nameof(sprite));
        }

        lock (_images)
        {
            _images.Add(name, (sprite, proportionalSize));
        }
    }

    public static bool TryGetImage(string name, [MaybeNullWhen(false)] out ISprite sprite, out bool proportionalSize)
    {
        lock (_images)
        {
            if (_images.TryGetValue(name, out var imageInfo))
            {
                sprite = imageInfo.Sprite;
                proportionalSize = imageInfo.ProportionalSize;
                return true;
            }

            // On a miss the outputs are null and false.
            sprite = null;
            proportionalSize = false;
            return false;
        }
    }
}
