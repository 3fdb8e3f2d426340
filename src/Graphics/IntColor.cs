using System.Globalization;
using System.Runtime.InteropServices;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics;

/// <summary>
/// A colour of four bytes. The fields lie in memory as B, G, R, A, the texel layout of
/// <see cref="TextureData"/>, so texel memory can be read and written as IntColors.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct IntColor : IEquatable<IntColor>
{
    [Serialize] public byte B;
    [Serialize] public byte G;
    [Serialize] public byte R;
    [Serialize] public byte A;

    /// <summary>
    /// Fully transparent black. As a colour key it only matches pixels that are already
    /// transparent black.
    /// </summary>
    public static readonly IntColor Zero = default;

    public IntColor(byte r, byte g, byte b, byte a)
    {
        B = b;
        G = g;
        R = r;
        A = a;
    }

    /// <summary>
    /// Converts a 0..1 colour, clamping each channel and rounding to the nearest byte.
    /// </summary>
    public IntColor(Color color)
    {
        B = ToByte(color.B);
        G = ToByte(color.G);
        R = ToByte(color.R);
        A = ToByte(color.A);
    }

    /// <summary>
    /// Reads "#RRGGBB" or "#RRGGBBAA" (the '#' is optional); a missing alpha is opaque.
    /// </summary>
    public static IntColor FromHex(string hex)
    {
        if (hex is null)
            throw new ArgumentNullException(nameof(hex));
        string digits = hex.StartsWith('#') ? hex[1..] : hex;
        if ((digits.Length != 6 && digits.Length != 8) ||
            !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            throw new FormatException($"'{hex}' is not a colour in the form #RRGGBB or #RRGGBBAA.");
        if (digits.Length == 6)
            value = (value << 8) | 0xFF;
        return new IntColor((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }

    public static explicit operator Color(IntColor color) => new Color(color);

    public readonly bool Equals(IntColor other) => B == other.B && G == other.G && R == other.R && A == other.A;

    public override readonly bool Equals(object obj) => obj is IntColor other && Equals(other);

    public override readonly int GetHashCode() => B | (G << 8) | (R << 16) | (A << 24);

    public static bool operator ==(IntColor c1, IntColor c2) => c1.Equals(c2);

    public static bool operator !=(IntColor c1, IntColor c2) => !c1.Equals(c2);

    private static byte ToByte(float channel) => (byte)MathF.Round(Math.Clamp(channel, 0f, 1f) * 255f);
}
