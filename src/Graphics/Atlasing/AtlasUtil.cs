using System.Numerics;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics.Atlasing;

/// <summary>
/// Packs rectangles into an atlas.
/// </summary>
public static class AtlasUtil
{
    /// <summary>
    /// Places every item in rows ("shelves"), tallest first, leaving padding pixels between
    /// neighbouring items, and picks the row width that gives the smallest atlas. On success the
    /// item-sized rects are added to result in input order.
    /// </summary>
    /// <param name="sizes">Each item and its size.</param>
    /// <param name="maxSize">The largest atlas allowed.</param>
    /// <param name="powerOf2">Whether each side of the atlas is rounded up to a power of 2.</param>
    /// <param name="padding">Pixels left between neighbouring items.</param>
    /// <param name="result">Receives each item and its rect in the atlas.</param>
    /// <param name="atlasSize">The size of the atlas (at least 1x1).</param>
    /// <returns>False, with nothing added, if the items do not fit in maxSize.</returns>
    public static bool ComputeAtlasRects<T>(IEnumerable<KeyValuePair<T, IntVector2>> sizes, IntVector2 maxSize, bool powerOf2, int padding,
                                            ICollection<KeyValuePair<T, IntRect>> result, out IntVector2 atlasSize)
    {
        ArgumentNullException.ThrowIfNull(sizes);
        ArgumentNullException.ThrowIfNull(result);
        if (padding < 0)
            throw new ArgumentOutOfRangeException(nameof(padding));

        var items = sizes.ToList();
        atlasSize = IntVector2.One;
        if (items.Count == 0)
            return maxSize.X >= 1 && maxSize.Y >= 1;

        // Tallest first, so each shelf wastes little height.
        var order = Enumerable.Range(0, items.Count)
            .OrderByDescending(i => items[i].Value.Y)
            .ThenByDescending(i => items[i].Value.X)
            .ToArray();

        long area = 0;
        int widest = 0;
        foreach (var item in items)
        {
            if (item.Value.X < 0 || item.Value.Y < 0)
                throw new ArgumentException("Item sizes must not be negative.", nameof(sizes));
            area += (long)(item.Value.X + padding) * (item.Value.Y + padding);
            widest = Math.Max(widest, item.Value.X);
        }

        IntRect[]? best = null;
        long bestArea = long.MaxValue;
        int width = Math.Max(Math.Max(widest, (int)Math.Sqrt(area)), 1);
        while (true)
        {
            int shelfWidth = Math.Min(width, maxSize.X);
            var rects = new IntRect[items.Count];
            IntVector2 used = PackShelves(items, order, shelfWidth, padding, rects);
            IntVector2 size = powerOf2 ? new IntVector2(Pow2(used.X), Pow2(used.Y)) : used;
            if (size.X <= maxSize.X && size.Y <= maxSize.Y && (long)size.X * size.Y < bestArea)
            {
                best = rects;
                bestArea = (long)size.X * size.Y;
                atlasSize = size;
            }
            if (shelfWidth >= maxSize.X)
                break;
            // Wider rows make shorter atlases; each step tries a quarter more width.
            width = Math.Max(width + 1, width + (width / 4));
        }

        if (best is null)
        {
            atlasSize = IntVector2.Zero;
            return false;
        }
        for (int i = 0; i < items.Count; i++)
            result.Add(new KeyValuePair<T, IntRect>(items[i].Key, best[i]));
        return true;
    }

    /// <summary>
    /// Fills rows left to right up to shelfWidth and returns the extent used (at least 1x1).
    /// </summary>
    private static IntVector2 PackShelves<T>(List<KeyValuePair<T, IntVector2>> items, int[] order, int shelfWidth, int padding, IntRect[] rects)
    {
        int x = 0, y = 0, shelfHeight = 0, usedWidth = 1;
        foreach (int i in order)
        {
            IntVector2 size = items[i].Value;
            if (x > 0 && x + size.X > shelfWidth)
            {
                y += shelfHeight + padding;
                x = 0;
                shelfHeight = 0;
            }
            rects[i] = new IntRect(x, y, size.X, size.Y);
            usedWidth = Math.Max(usedWidth, x + size.X);
            shelfHeight = Math.Max(shelfHeight, size.Y);
            x += size.X + padding;
        }
        return new IntVector2(usedWidth, Math.Max(y + shelfHeight, 1));
    }

    private static int Pow2(int value) => (int)BitOperations.RoundUpToPowerOf2((uint)value);
}
