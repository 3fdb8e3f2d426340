/*
 * Describes a display mode by width, height and refresh rate as a value type that compares and
 * hashes by those three fields. Only they are marked for serialization and portable hashing;
 * Resolution is a view over Width and Height. Default is all zeros.
 */
using Ixmeno.Geometry;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;

namespace Ixmeno.Windows;

[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public struct ScreenMode : IEquatable<ScreenMode>, IComparable<ScreenMode>
{
    public static readonly ScreenMode Default;

    [Serialize]
    [PortableHash]
    public int Width;

    [Serialize]
    [PortableHash]
    public int Height;

    [Serialize]
    [PortableHash]
    public int RefreshRate;

    public IntVector2 Resolution
    {
        readonly get
        {
            return new IntVector2(Width, Height);
        }
        set
        {
            Width = value.X;
            Height = value.Y;
        }
    }

    public ScreenMode(int width, int height, int refreshRate)
    {
        Width = width;
        Height = height;
        RefreshRate = refreshRate;
    }

    public ScreenMode(IntVector2 resolution, int refreshRate)
    {
        Width = resolution.X;
        Height = resolution.Y;
        RefreshRate = refreshRate;
    }

    public readonly bool Equals(ScreenMode other)
    {
        return Width == other.Width && Height == other.Height && RefreshRate == other.RefreshRate;
    }

    public override readonly bool Equals(object? obj)
    {
        return obj is ScreenMode other && Equals(other);
    }

    /// <summary>
    /// Mixes the fields in order, multiplying by 397 before each XOR. unchecked lets the products
    /// wrap instead of throwing in a checked context.
    /// </summary>
    public override readonly int GetHashCode()
    {
        unchecked
        {
            var hash = Width;
            hash = (hash * 397) ^ Height;
            hash = (hash * 397) ^ RefreshRate;
            return hash;
        }
    }

    /// <summary>
    /// Orders by width, then height, then refresh rate, so 1280 x 1024 @ 144 sorts before 1920 x
    /// 1080 @ 30.
    /// </summary>
    public readonly int CompareTo(ScreenMode other)
    {
        var res = Width.CompareTo(other.Width);
        if (res != 0)
            return res;

        res = Height.CompareTo(other.Height);
        if (res != 0)
            return res;

        return RefreshRate.CompareTo(other.RefreshRate);
    }

    public override readonly string ToString()
    {
        // Gives, for example, "1920 x 1080 @ 60hz".
        return $"{Width} x {Height} @ {RefreshRate}hz";
    }

    public static bool operator ==(ScreenMode left, ScreenMode right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(ScreenMode left, ScreenMode right)
    {
        return !left.Equals(right);
    }
}
