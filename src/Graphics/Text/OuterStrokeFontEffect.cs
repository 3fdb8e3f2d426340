/*
 * Draws a colored outline around a rasterized glyph, and asks for padding equal to the stroke
 * thickness rounded up so the outline fits inside the padded rect. ApplyEffect first builds a
 * distance map over that padded rect, seeded from pixels with nonzero alpha and spread outward
 * with the nearest seed. It then paints, row by row in parallel, every pixel that is not fully
 * opaque and lies closer than the thickness. The stroke fades with distance, and any partial glyph
 * pixel is blended over it.
 */
using System.Threading.Tasks;
using Ixmeno.Geometry;
using Ixmeno.Performance;
using Ixmeno.Pooling;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics.Text;

[SerialDerivedType(TypeName = "OuterStroke")]
[ReflectiveSerialization(Explicit = true)]
internal class OuterStrokeFontEffect : IFontEffect
{
    [Serialize]
    public IntColor Color { get; set; }

    [Serialize(Optional = true)]
    public float RelativeThickness { get; set; }

    [Serialize(Optional = true)]
    public float AbsoluteThickness { get; set; }

    /// <summary>
    /// Exponent of the fade curve; 1 fades linearly from full strength at the glyph to zero at the
    /// thickness.
    /// </summary>
    [Serialize(Optional = true)]
    public float Falloff { get; set; } = 1;

    GlyphPadding IFontEffect.GetExtraGlyphPadding(int fontSize)
    {
        // Example: RelativeThickness 0.1, AbsoluteThickness 1 and fontSize 16 give 2.6, so padding
        // 3.
        int padding = (int)Mathx.Ceiling(GetThickness(fontSize));
        return new GlyphPadding(padding);
    }

    void IFontEffect.ApplyEffect(TextureData data, int fontSize, IntRect baseGlyphRect, GlyphPadding padding)
    {
        IntRect fullPaddedRect = padding.ExtendRect(baseGlyphRect);

        float thickness = GetThickness(fontSize);
        var distanceMap = new Fast2DArray<(int sqrDist, IntVector2 nearest)>(fullPaddedRect.Width, fullPaddedRect.Height);
        InitDistMap(distanceMap, data, fullPaddedRect.Location);

        // Squared distances are compared, so pixels outside the stroke need no square root. A
        // thickness of 0 paints nothing, since no distance is below 0.
        float thicknessSqr = thickness.Squared();

        // Rows are independent: each pixel reads only its own finished distance entry and writes
        // only its own texel.
        Parallel.For(fullPaddedRect.Top, fullPaddedRect.Bottom, y =>
        {
            for (int x = fullPaddedRect.Left; x < fullPaddedRect.Right; x++)
            {
                var srcFrag = data[x, y, 0];
                // Fully opaque glyph pixels are left unchanged. Partially transparent ones have
                // distance 0, so they get the full-strength stroke beneath them.
                if (srcFrag.A < 255)
                {
                    float sqrDist = distanceMap[x - fullPaddedRect.Left, y - fullPaddedRect.Top].sqrDist;
                    if (sqrDist < thicknessSqr)
                    {
                        float dist = Mathx.Sqrt(sqrDist);
                        // Example: thickness 4 and dist 2 give 0.5 * 255 = 127 with Falloff 1, and
                        // 0.25 * 255 = 63 with Falloff 2.
                        byte a = (byte)(Mathx.Pow(1f - (dist / thickness), Falloff) * 255);
                        var dstFrag = Color;
                        // Scales the stroke alpha by the fade in integer math: Color.A 200 with a
                        // 127 gives 99.
                        dstFrag.A = (byte)((dstFrag.A * a) / 255);

                        // Blends the partial glyph pixel over the stroke. Color channels are
                        // weighted by source alpha, and alpha follows source-over: source A 128
                        // over stroke A 99 gives 63 + 99 = 162.
                        if (srcFrag.A > 0)
                        {
                            dstFrag.R = (byte)Mathx.Min((srcFrag.A * srcFrag.R / 255) + ((255 - srcFrag.A) * dstFrag.R / 255), 255);
                            dstFrag.G = (byte)Mathx.Min((srcFrag.A * srcFrag.G / 255) + ((255 - srcFrag.A) * dstFrag.G / 255), 255);
                            dstFrag.B = (byte)Mathx.Min((srcFrag.A * srcFrag.B / 255) + ((255 - srcFrag.A) * dstFrag.B / 255), 255);
                            dstFrag.A = (byte)Mathx.Min(((255 - dstFrag.A) * srcFrag.A / 255) + dstFrag.A, 255);
                        }

                        data[x, y, 0] = dstFrag;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Breadth-first spread of distances to the nearest glyph pixel. Each dequeued cell offers its
    /// nearest seed to its up to 8 neighbours, clamped at the map edges. A neighbour takes the seed
    /// only if that gives a smaller squared distance, and is then queued. Stored distances only
    /// shrink and never go below zero, so the loop ends.
    /// </summary>
    private static void InitDistMap(Fast2DArray<(int sqrDist, IntVector2 nearest)> distMap, TextureData data, IntVector2 dataOffset)
    {
        using TempQueue<IntVector2> queue = TempQueue<IntVector2>.Alloc();

        for (int y = 0; y < distMap.Height; y++)
        {
            for (int x = 0; x < distMap.Width; x++)
            {
                if (data[x + dataOffset.X, y + dataOffset.Y, 0].A > 0)
                {
                    IntVector2 vec = new(x, y);
                    distMap[x, y] = (0, vec);
                    queue.Enqueue(vec);
                }
                else
                {
                    distMap[x, y] = (int.MaxValue, IntVector2.Zero);
                }
            }
        }

        while (queue.Count > 0)
        {
            IntVector2 vec = queue.Dequeue();
            var v = distMap[vec.X, vec.Y];
            IntRect searchRect = IntRect.FromEdges(
                Mathx.Max(vec.X - 1, 0),
                Mathx.Max(vec.Y - 1, 0),
                Mathx.Min(vec.X + 1, distMap.Width - 1),
                Mathx.Min(vec.Y + 1, distMap.Height - 1));
            for (int y = searchRect.Top; y <= searchRect.Bottom; y++)
            {
                for (int x = searchRect.Left; x <= searchRect.Right; x++)
                {
                    if (x != vec.X || y != vec.Y)
                    {
                        var other = distMap[x, y];
                        // Only neighbours holding a larger distance can improve, which keeps the
                        // spread from flowing back toward the seeds.
                        if (v.sqrDist < other.sqrDist)
                        {
                            // Distance is measured straight to the carried seed rather than summed
                            // step by step, so a seed at (0,0) gives cell (3,4) exactly 25.
                            int otherSqrDist = (v.nearest.X - x).Squared() + (y - v.nearest.Y).Squared();
                            if (otherSqrDist < other.sqrDist)
                            {
                                distMap[x, y] = (otherSqrDist, v.nearest);
                                queue.Enqueue(new IntVector2(x, y));
                            }
                        }
                    }
                }
            }
        }
    }

    private float GetThickness(int fontSize) => RelativeThickness * fontSize + AbsoluteThickness;
}
