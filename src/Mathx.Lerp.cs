using System;
using System.Runtime.CompilerServices;

namespace Ixmeno;

/// <summary>
///     Class extending the standard math operations with computer graphics oriented operations.
/// </summary>
public static partial class Mathx
{
    #region Multiply by 2^x

    /// <summary>
    ///     Calculates <paramref name="x" /> &#xD7; 2<sup><paramref name="n" /></sup>.
    /// </summary>
    /// <param name="x">
    ///     A single-precision floating-point number.
    /// </param>
    /// <param name="n">
    ///     A 32-bit signed integer.
    /// </param>
    /// <returns>
    ///     The product of <paramref name="x" /> times 2 raised to the power <paramref name="n" />.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float ScaleB(float x, int n) => MathF.ScaleB(x, n);

    #endregion

    #region Call to Min(Max(t, 0), 1)

    #region Lerp

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Lerp(double from, double to, double t)
    {
        // Clamping makes a t outside [0, 1] return an endpoint, so t = −1 returns from and t = 2
        // returns to. UnclampedLerp uses the same formula without this step and extrapolates
        // instead.
        t = Min(Max(t, 0), 1);
        // The span is scaled by t and added to from. For from = 2, to = 6, t = 0.25 this gives 2 +
        // 4 × 0.25 = 3.
        return from + (to - from) * t;
    }

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Lerp(Range<double> range, double t) => Lerp(range.Min, range.Max, t);
    
    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Lerp(float from, float to, float t)
    {
        t = Min(Max(t, 0), 1);
        // For from = 1, to = 3, t = 0.5 this gives 1 + 2 × 0.5 = 2.
        return from + (to - from) * t;
    }

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Lerp(Range<float> range, float t) => Lerp(range.Min, range.Max, t);
    
    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static decimal Lerp(decimal from, decimal to, decimal t)
    {
        // The clamp uses System.Math here, which keeps t in [0, 1] for decimal in the same way as
        // the other overloads.
        t = Math.Min(Math.Max(t, 0), 1);
        // Decimal arithmetic throws OverflowException instead of wrapping, so this line throws if
        // to − from or the product is outside the decimal range.
        return from + (to - from) * t;
    }

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static decimal Lerp(Range<decimal> range, decimal t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Lerp(long from, long to, double t)
    {
        // The clamp keeps the scaled offset no larger than the span, so the result does not
        // extrapolate past from or to.
        t = Min(Max(t, 0), 1);
        // The cast truncates toward zero in either direction, so a fractional offset always rounds
        // toward from. For from = 0, to = 10, t = 0.25: 2.5 becomes 2. For from = 10, to = 0, t =
        // 0.25: −2.5 becomes −2, giving 8.
        return from + (long)((to - from) * t);
    }

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Lerp(long from, long to, float t)
    {
        t = Min(Max(t, 0), 1);
        // A long times a float is computed in float, so spans above 2^24 lose their low bits
        // before the cast. Truncation still rounds toward from, as in the double overload.
        return from + (long)((to - from) * t);
    }

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Lerp(Range<long> range, double t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Lerp(Range<long> range, float t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong Lerp(ulong from, ulong to, double t)
    {
        t = Min(Max(t, 0), 1);
        // Subtracting unsigned values wraps, so the smaller value is always taken from the larger,
        // and the offset is added or removed according to direction. For from = 10, to = 4, t =
        // 0.5 this gives 10 − (ulong)(6 × 0.5) = 10 − 3 = 7. Without the branch, to − from would
        // wrap to a value near ulong.MaxValue.
        return to >= from ? from + (ulong)((to - from) * t) : from - (ulong)((from - to) * t);
    }

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong Lerp(ulong from, ulong to, float t)
    {
        t = Min(Max(t, 0), 1);
        // The branch is the same as in the double overload. Here the ulong difference becomes a
        // float before the multiply, so spans above 2^24 are rounded to float precision before
        // truncation.
        return to >= from ? from + (ulong)((to - from) * t) : from - (ulong)((from - to) * t);
    }

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong Lerp(Range<ulong> range, double t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong Lerp(Range<ulong> range, float t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Lerp(int from, int to, double t)
    {
        t = Min(Max(t, 0), 1);
        // The short and sbyte overloads widen to int, call this method and cast the result back.
        // With t clamped, the truncated offset is no larger than the span, so the result lies
        // between from and to and fits the narrower type again. For from = 3, to = −3, t = 0.5: −3
        // stays −3, giving 0.
        return from + (int)((to - from) * t);
    }

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Lerp(int from, int to, float t)
    {
        t = Min(Max(t, 0), 1);
        // An int times a float is computed in float, so int spans above 2^24 are rounded before
        // truncation toward zero.
        return from + (int)((to - from) * t);
    }

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Lerp(Range<int> range, double t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Lerp(Range<int> range, float t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Lerp(uint from, uint to, double t)
    {
        t = Min(Max(t, 0), 1);
        // The byte and ushort overloads widen to uint, call this method and cast back. The
        // direction branch keeps to − from from wrapping when to < from. For from = 200, to = 100,
        // t = 0.25 this gives 200 − 25 = 175.
        return to >= from ? from + (uint)((to - from) * t) : from - (uint)((from - to) * t);
    }

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Lerp(uint from, uint to, float t)
    {
        t = Min(Max(t, 0), 1);
        // This uses the same branch as the double overload. The uint difference becomes a float,
        // so spans above 2^24 are rounded before truncation.
        return to >= from ? from + (uint)((to - from) * t) : from - (uint)((from - to) * t);
    }

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Lerp(Range<uint> range, double t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Lerp(Range<uint> range, float t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Lerp(short from, short to, double t) => (short)Lerp((int)from, (int)to, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Lerp(short from, short to, float t) => (short)Lerp((int)from, (int)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Lerp(Range<short> range, double t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Lerp(Range<short> range, float t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Lerp(ushort from, ushort to, double t) => (ushort)Lerp((uint)from, (uint)to, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Lerp(ushort from, ushort to, float t) => (ushort)Lerp((uint)from, (uint)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Lerp(Range<ushort> range, double t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Lerp(Range<ushort> range, float t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Lerp(byte from, byte to, double t) => (byte)Lerp((uint)from, (uint)to, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Lerp(byte from, byte to, float t) => (byte)Lerp((uint)from, (uint)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Lerp(Range<byte> range, double t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Lerp(Range<byte> range, float t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Lerp(sbyte from, sbyte to, double t) => (sbyte)Lerp((int)from, (int)to, t);

    /// <summary>
    ///     Linearly interpolates between a and b by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Lerp(sbyte from, sbyte to, float t) => (sbyte)Lerp((int)from, (int)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Lerp(Range<sbyte> range, double t) => Lerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Lerp(Range<sbyte> range, float t) => Lerp(range.Min, range.Max, t);

    #endregion

    #region UnclampedLerp

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double UnclampedLerp(double from, double to, double t) => from + (to - from) * t;

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double UnclampedLerp(Range<double> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float UnclampedLerp(float from, float to, float t) => from + (to - from) * t;

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float UnclampedLerp(Range<float> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static decimal UnclampedLerp(decimal from, decimal to, decimal t) => from + (to - from) * t;

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static decimal UnclampedLerp(Range<decimal> range, decimal t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long UnclampedLerp(long from, long to, double t) => from + (long)((to - from) * t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long UnclampedLerp(long from, long to, float t) => from + (long)((to - from) * t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long UnclampedLerp(Range<long> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long UnclampedLerp(Range<long> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong UnclampedLerp(ulong from, ulong to, double t) => to >= from ? from + (ulong)((to - from) * t) : from - (ulong)((from - to) * t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong UnclampedLerp(ulong from, ulong to, float t) => to >= from ? from + (ulong)((to - from) * t) : from - (ulong)((from - to) * t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong UnclampedLerp(Range<ulong> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong UnclampedLerp(Range<ulong> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int UnclampedLerp(int from, int to, double t) => from + (int)((to - from) * t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int UnclampedLerp(int from, int to, float t) => from + (int)((to - from) * t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int UnclampedLerp(Range<int> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int UnclampedLerp(Range<int> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint UnclampedLerp(uint from, uint to, double t) => to >= from ? from + (uint)((to - from) * t) : from - (uint)((from - to) * t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint UnclampedLerp(uint from, uint to, float t) => to >= from ? from + (uint)((to - from) * t) : from - (uint)((from - to) * t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint UnclampedLerp(Range<uint> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint UnclampedLerp(Range<uint> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short UnclampedLerp(short from, short to, double t) => (short)UnclampedLerp((int)from, (int)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short UnclampedLerp(short from, short to, float t) => (short)UnclampedLerp((int)from, (int)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short UnclampedLerp(Range<short> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short UnclampedLerp(Range<short> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort UnclampedLerp(ushort from, ushort to, double t) => (ushort)UnclampedLerp((uint)from, (uint)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort UnclampedLerp(ushort from, ushort to, float t) => (ushort)UnclampedLerp((uint)from, (uint)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort UnclampedLerp(Range<ushort> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort UnclampedLerp(Range<ushort> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte UnclampedLerp(byte from, byte to, double t) => (byte)UnclampedLerp((uint)from, (uint)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte UnclampedLerp(byte from, byte to, float t) => (byte)UnclampedLerp((uint)from, (uint)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte UnclampedLerp(Range<byte> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte UnclampedLerp(Range<byte> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte UnclampedLerp(sbyte from, sbyte to, double t) => (sbyte)UnclampedLerp((int)from, (int)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte UnclampedLerp(sbyte from, sbyte to, float t) => (sbyte)UnclampedLerp((int)from, (int)to, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte UnclampedLerp(Range<sbyte> range, double t) => UnclampedLerp(range.Min, range.Max, t);

    /// <summary>
    ///     Linearly interpolates between from and to by t
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte UnclampedLerp(Range<sbyte> range, float t) => UnclampedLerp(range.Min, range.Max, t);

    #endregion

    #region EaseIn

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double EaseIn(double from, double to, double t)
    {
        // The clamp stops extrapolation past either end, since t³ grows fast: t = 2 would give 8
        // times the span.
        t = Min(Max(t, 0), 1);
        // Cubing makes the curve start slowly: t = 0.5 gives 0.125 of the span, the mirror of
        // EaseOut's 0.875. For from = 0, to = 100 this returns 12.5.
        return (to - from) * t * t * t + from;
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double EaseIn(Range<double> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float EaseIn(float from, float to, float t)
    {
        t = Min(Max(t, 0), 1);
        // This is the same curve as the double overload. For from = 0, to = 8, t = 0.5 it returns
        // 1.
        return (to - from) * t * t * t + from;
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float EaseIn(Range<float> range, float t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long EaseIn(long from, long to, double t)
    {
        t = Min(Max(t, 0), 1);
        // The multiplications run left to right, so (to − from) becomes a double at the first one.
        // The whole eased offset is then truncated once, toward zero, before from is added. For
        // from = 0, to = 10, t = 0.5: 1.25 becomes 1.
        return (long)((to - from) * t * t * t) + from;
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long EaseIn(long from, long to, float t)
    {
        t = Min(Max(t, 0), 1);
        // The long difference becomes a float at the first multiply. Spans above 2^24 are rounded
        // before the single truncation toward zero.
        return (long)((to - from) * t * t * t) + from;
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long EaseIn(Range<long> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long EaseIn(Range<long> range, float t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong EaseIn(ulong from, ulong to, double t)
    {
        t = Min(Max(t, 0), 1);
        // The direction branch matches the one in Lerp. Because the offset is truncated, small
        // spans stay at from until the eased offset reaches 1. For from = 10, to = 4, t = 0.5: 6 ×
        // 0.125 = 0.75 truncates to 0, so the result is still 10.
        return to >= from ? (ulong)((to - from) * t * t * t) + from : from - (ulong)((from - to) * t * t * t);
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong EaseIn(ulong from, ulong to, float t)
    {
        t = Min(Max(t, 0), 1);
        // This uses the same branch as the double overload. The ulong difference becomes a float
        // at the first multiply, so spans above 2^24 are rounded first.
        return to >= from ? (ulong)((to - from) * t * t * t) + from : from - (ulong)((from - to) * t * t * t);
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong EaseIn(Range<ulong> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong EaseIn(Range<ulong> range, float t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int EaseIn(int from, int to, double t)
    {
        t = Min(Max(t, 0), 1);
        // The short and sbyte overloads widen to int and cast back. The truncated offset is never
        // larger than the span, so the result stays between from and to. For from = 0, to = 100, t
        // = 0.5: 12.5 becomes 12.
        return (int)((to - from) * t * t * t) + from;
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int EaseIn(int from, int to, float t)
    {
        t = Min(Max(t, 0), 1);
        return (int)((to - from) * t * t * t) + from;
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int EaseIn(Range<int> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int EaseIn(Range<int> range, float t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint EaseIn(uint from, uint to, double t)
    {
        t = Min(Max(t, 0), 1);
        // The byte and ushort overloads widen to uint and cast back. The branch avoids unsigned
        // wrap when to < from. For from = 100, to = 0, t = 0.5: 100 − 12 = 88.
        return to >= from ? (uint)((to - from) * t * t * t) + from : from - (uint)((from - to) * t * t * t);
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint EaseIn(uint from, uint to, float t)
    {
        t = Min(Max(t, 0), 1);
        // This uses the same branch as the double overload. The uint difference becomes a float at
        // the first multiply.
        return to >= from ? (uint)((to - from) * t * t * t) + from : from - (uint)((from - to) * t * t * t);
    }

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint EaseIn(Range<uint> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint EaseIn(Range<uint> range, float t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short EaseIn(short from, short to, double t) => (short)EaseIn((int)from, (int)to, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short EaseIn(short from, short to, float t) => (short)EaseIn((int)from, (int)to, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short EaseIn(Range<short> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short EaseIn(Range<short> range, float t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort EaseIn(ushort from, ushort to, double t) => (ushort)EaseIn((uint)from, (uint)to, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort EaseIn(ushort from, ushort to, float t) => (ushort)EaseIn((uint)from, (uint)to, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort EaseIn(Range<ushort> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort EaseIn(Range<ushort> range, float t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte EaseIn(byte from, byte to, double t) => (byte)EaseIn((uint)from, (uint)to, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte EaseIn(byte from, byte to, float t) => (byte)EaseIn((uint)from, (uint)to, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte EaseIn(Range<byte> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte EaseIn(Range<byte> range, float t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte EaseIn(sbyte from, sbyte to, double t) => (sbyte)EaseIn((int)from, (int)to, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte EaseIn(sbyte from, sbyte to, float t) => (sbyte)EaseIn((int)from, (int)to, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte EaseIn(Range<sbyte> range, double t) => EaseIn(range.Min, range.Max, t);

    /// <summary>
    ///     Performs a cubic easing in between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte EaseIn(Range<sbyte> range, float t) => EaseIn(range.Min, range.Max, t);
    #endregion

    #region EaseOut
    /// <summary>
    ///     Performs a cubic easing out between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double EaseOut(double from, double to, double t)
    {
        // The clamp must come before the decrement. Otherwise a t above 1 stays positive after the
        // shift and overshoots: t = 2 becomes 1, giving 1 + 1 = 2, or twice the span past from.
        t = Min(Max(t, 0), 1);
        // Shifting the clamped t from [0, 1] into [-1, 0] makes t³ + 1 run from 0 to 1, rising
        // fastest at the start. This is the cubic ease-out 1 − (1 − t)³. At t = 0.5, t becomes
        // −0.5, its cube is −0.125, and adding 1 gives 0.875, so the result is 87.5% of the way
        // from from to to.
        t--;
        return (to - from) * (t * t * t + 1) + from;
    }
    
    /// <summary>
    ///     Performs a cubic easing out between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double EaseOut(Range<double> range, double t) => EaseOut(range.Min, range.Max, t);
    
    /// <summary>
    ///     Performs a cubic easing out between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float EaseOut(float from, float to, float t)
    {
        t = Min(Max(t, 0), 1);
        // This is the same shift into [-1, 0] as the double overload, so that t³ + 1 goes from 0
        // at t = 0 to 1 at t = 1.
        t--;
        return (to - from) * (t * t * t + 1) + from;
    }
    
    /// <summary>
    ///     Performs a cubic easing out between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float EaseOut(Range<float> range, float t) => EaseOut(range.Min, range.Max, t);
    
    /// <summary>
    ///     Performs a cubic easing out between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long EaseOut(long from, long to, double t)
    {
        t = Min(Max(t, 0), 1);
        // The shift works as in the double overload, mapping the clamped t from [0, 1] to [-1, 0].
        t--;
        // The eased fraction (t³ + 1) lies in [0, 1], and the offset is truncated toward zero
        // before from is added. For from = 0, to = 10, t = 0.5: 10 × 0.875 = 8.75 becomes 8.
        return (long)((to - from) * (t * t * t + 1)) + from;
    }
    
    /// <summary>
    ///     Performs a cubic easing out between from and to
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long EaseOut(long from, long to, float t)
    {
        t = Min(Max(t, 0), 1);
        // The shift works as in the double overload. Clamping first keeps the shifted t within
        // [-1, 0].
        t--;
        // The long difference is multiplied in float, so spans above 2^24 are rounded before
        // truncation toward zero.
        return (long)((to - from) * (t * t * t + 1)) + from;
    }
    #endregion
    #endregion
}
