using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixmeno;

public static partial class Mathx {
    /// <summary>
    ///   Returns the absolute value of a double.
    /// </summary>
    /// <param name="value">
    ///   A number that is greater than or equal to <see cref="double.MinValue" />, but less than or equal to <see cref="double.MaxValue" />.
    /// </param>
    /// <returns>
    ///   A double that is greater than or equal to 0, but less than or equal to <see cref="double.MaxValue" />.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Abs(double value) {
        // Math.Abs keeps the sign bit rules of IEEE doubles, so -0.0 becomes +0.0 and NaN stays
        // NaN.
        return Math.Abs(value);
    }

    /// <summary>
    ///   Returns the absolute value of a float.
    /// </summary>
    /// <param name="value">
    ///   A number that is greater than or equal to <see cref="float.MinValue" />, but less than or equal to <see cref="float.MaxValue" />.
    /// </param>
    /// <returns>
    ///   An float that is greater than or equal to 0, but less than or equal to <see cref="float.MaxValue" />.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Abs(float value) {
        return Math.Abs(value);
    }

    /// <summary>
    ///   Returns the absolute value of a long.
    /// </summary>
    /// <param name="value">
    ///   A number that is greater than or equal to <see cref="long.MinValue" />, but less than or equal to <see cref="long.MaxValue" />.
    /// </param>
    /// <returns>
    ///   A long that is greater than or equal to 0, but less than or equal to <see cref="long.MaxValue" />.
    /// </returns>
    /// <exception cref="OverflowException">
    ///   The absolute value of <paramref name="value" /> is greater than <see cref="long.MaxValue" />.
    /// </exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Abs(long value) {
        // Math.Abs throws OverflowException for long.MinValue, because its magnitude is one more
        // than long.MaxValue.
        return Math.Abs(value);
    }

    /// <summary>
    ///   Returns the absolute value of a int.
    /// </summary>
    /// <param name="value">
    ///   A number that is greater than or equal to <see cref="int.MinValue" />, but less than or equal to <see cref="int.MaxValue" />.
    /// </param>
    /// <returns>
    ///   A int that is greater than or equal to 0, but less than or equal to <see cref="int.MaxValue" />.
    /// </returns>
    /// <exception cref="OverflowException">
    ///   The absolute value of <paramref name="value" /> is greater than <see cref="int.MaxValue" />.
    /// </exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Abs(int value) {
        // Throws OverflowException for int.MinValue (-2147483648); every other input has a
        // representable absolute value.
        return Math.Abs(value);
    }

    /// <summary>
    ///   Returns the absolute value of a short.
    /// </summary>
    /// <param name="value">
    ///   A number that is greater than or equal to <see cref="short.MinValue" />, but less than or equal to <see cref="short.MaxValue" />.
    /// </param>
    /// <returns>
    ///   A short that is greater than or equal to 0, but less than or equal to <see cref="short.MaxValue" />.
    /// </returns>
    /// <exception cref="OverflowException">
    ///   The absolute value of <paramref name="value" /> is greater than <see cref="short.MaxValue" />.
    /// </exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Abs(short value) {
        // Throws OverflowException for short.MinValue (-32768).
        return Math.Abs(value);
    }

    /// <summary>
    ///   Returns the absolute value of a sbyte.
    /// </summary>
    /// <param name="value">
    ///   A number that is greater than or equal to <see cref="sbyte.MinValue" />, but less than or equal to <see cref="sbyte.MaxValue" />.
    /// </param>
    /// <returns>
    ///   A sbyte that is greater than or equal to 0, but less than or equal to <see cref="sbyte.MaxValue" />.
    /// </returns>
    /// <exception cref="OverflowException">
    ///   The absolute value of <paramref name="value" /> is greater than <see cref="sbyte.MaxValue" />.
    /// </exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Abs(sbyte value) {
        // Throws OverflowException for sbyte.MinValue (-128).
        return Math.Abs(value);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Max(double value1, double value2) {
        // Math.Max returns NaN when either input is NaN, and treats +0.0 as larger than -0.0.
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Max(this float value1, float value2) {
        // Same NaN and signed-zero rules as the double overload.
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Max(long value1, long value2) {
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong Max(ulong value1, ulong value2) {
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Max(this int value1, int value2) {
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Max(uint value1, uint value2) {
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Max(short value1, short value2) {
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Max(ushort value1, ushort value2) {
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Max(byte value1, byte value2) {
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is larger.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Max(sbyte value1, sbyte value2) {
        return Math.Max(value1, value2);
    }

    /// <summary>
    ///   Returns the larger magnitude of two double-precision floating-point numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>
    ///   value1 or value2, whichever has the larger magnitude.
    ///
    ///   If one or both inputs is a NaN, then a NaN is returned.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double MaxMagnitude(double value1, double value2) {
        // On equal magnitudes, such as -2 and 2, the positive value is returned.
        return Math.MaxMagnitude(value1, value2);
    }

    /// <summary>
    ///   Returns the larger magnitude of two single-precision floating-point numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>
    ///   value1 or value2, whichever has the larger magnitude.
    ///
    ///   If one or both inputs is a NaN, then a NaN is returned.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float MaxMagnitude(float value1, float value2) {
        return MathF.MaxMagnitude(value1, value2);
    }

    /// <summary>
    ///   Returns the larger magnitude of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>value1 or value2, whichever has the larger magnitude.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long MaxMagnitude(long value1, long value2) {
        // Abs throws OverflowException if either input is long.MinValue. On equal magnitudes
        // value1 wins, so (-3, 3) returns -3 and (3, -3) returns 3.
        return Abs(value1) < Abs(value2) ? value2 : value1;
    }

    /// <summary>
    ///   Returns the larger magnitude of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>value1 or value2, whichever has the larger magnitude.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int MaxMagnitude(int value1, int value2) {
        // Abs throws OverflowException for int.MinValue. On a tie in magnitude value1 is returned:
        // (-5, 5) gives -5.
        return Abs(value1) < Abs(value2) ? value2 : value1;
    }

    /// <summary>
    ///   Returns the larger magnitude of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>value1 or value2, whichever has the larger magnitude.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short MaxMagnitude(short value1, short value2) {
        // Abs throws OverflowException for short.MinValue. On a tie in magnitude value1 is
        // returned.
        return Abs(value1) < Abs(value2) ? value2 : value1;
    }

    /// <summary>
    ///   Returns the larger magnitude of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>value1 or value2, whichever has the larger magnitude.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte MaxMagnitude(sbyte value1, sbyte value2) {
        // Abs throws OverflowException for sbyte.MinValue. On a tie in magnitude value1 is
        // returned.
        return Abs(value1) < Abs(value2) ? value2 : value1;
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Min(double value1, double value2) {
        // Returns NaN when either input is NaN, and treats -0.0 as smaller than +0.0.
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Min(this float value1, float value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Min(long value1, long value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong Min(ulong value1, ulong value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Min(this int value1, int value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Min(uint value1, uint value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Min(short value1, short value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Min(ushort value1, ushort value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Min(byte value1, byte value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>Parameter <paramref name="value1" /> or <paramref name="value2" />, whichever is smaller.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Min(sbyte value1, sbyte value2) {
        return Math.Min(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller magnitude of two double-precision floating-point numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>
    ///   value1 or value2, whichever has the smaller magnitude.
    ///
    ///   If one or both inputs is a NaN, then a NaN is returned.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double MinMagnitude(double value1, double value2) {
        // On equal magnitudes, such as -2 and 2, the negative value is returned.
        return Math.MinMagnitude(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller magnitude of two single-precision floating-point numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>
    ///   value1 or value2, whichever has the smaller magnitude.
    ///
    ///   If one or both inputs is a NaN, then a NaN is returned.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float MinMagnitude(float value1, float value2) {
        return MathF.MinMagnitude(value1, value2);
    }

    /// <summary>
    ///   Returns the smaller magnitude of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>value1 or value2, whichever has the smaller magnitude.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long MinMagnitude(long value1, long value2) {
        // The >= means that on a tie value2 is returned, so (-3, 3) gives 3 and (3, -3) gives -3.
        // This is the opposite side of the tie from MaxMagnitude. Abs throws OverflowException for
        // long.MinValue.
        return Abs(value1) >= Abs(value2) ? value2 : value1;
    }

    /// <summary>
    ///   Returns the smaller magnitude of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>value1 or value2, whichever has the smaller magnitude.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int MinMagnitude(int value1, int value2) {
        // On a tie in magnitude value2 is returned. Abs throws OverflowException for int.MinValue.
        return Abs(value1) >= Abs(value2) ? value2 : value1;
    }

    /// <summary>
    ///   Returns the smaller magnitude of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>value1 or value2, whichever has the smaller magnitude.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short MinMagnitude(short value1, short value2) {
        // On a tie in magnitude value2 is returned. Abs throws OverflowException for
        // short.MinValue.
        return Abs(value1) >= Abs(value2) ? value2 : value1;
    }

    /// <summary>
    ///   Returns the smaller magnitude of two numbers.
    /// </summary>
    /// <param name="value1">The first of two numbers to compare.</param>
    /// <param name="value2">The second of two numbers to compare.</param>
    /// <returns>value1 or value2, whichever has the smaller magnitude.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte MinMagnitude(sbyte value1, sbyte value2) {
        // On a tie in magnitude value2 is returned. Abs throws OverflowException for
        // sbyte.MinValue.
        return Abs(value1) >= Abs(value2) ? value2 : value1;
    }

    /// <summary>
    ///   Returns a value indicating the sign of a double-precision floating-point number.
    /// </summary>
    /// <param name="value">
    ///   A signed number.
    /// </param>
    /// <returns>
    ///   A number that indicates the sign of value, as shown in the following table.
    ///
    ///   Value: -1, Meaning: value is less than zero.
    ///   Value: 0, Meaning: value is equal to zero, positive zero, or negative zero.
    ///   Value: 1, Meaning: value is greater than zero.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Sign(double value) {
        // Math.Sign throws ArithmeticException for NaN instead of returning a sign.
        return Math.Sign(value);
    }

    /// <summary>
    ///   Returns a value indicating the sign of a single-precision floating-point number.
    /// </summary>
    /// <param name="value">
    ///   A signed number.
    /// </param>
    /// <returns>
    ///   A number that indicates the sign of value, as shown in the following table.
    ///
    ///   Value: -1, Meaning: value is less than zero.
    ///   Value: 0, Meaning: value is equal to zero, positive zero, or negative zero.
    ///   Value: 1, Meaning: value is greater than zero.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Sign(float value) {
        // Math.Sign throws ArithmeticException for NaN.
        return Math.Sign(value);
    }

    /// <summary>
    ///   Returns a value indicating the sign of a long.
    /// </summary>
    /// <param name="value">
    ///   A signed number.
    /// </param>
    /// <returns>
    ///   A number that indicates the sign of value, as shown in the following table.
    ///
    ///   Value: -1, Meaning: value is less than zero.
    ///   Value: 0, Meaning: value is equal to zero, positive zero, or negative zero.
    ///   Value: 1, Meaning: value is greater than zero.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Sign(long value) {
        return Math.Sign(value);
    }

    /// <summary>
    ///   Returns a value indicating the sign of a int.
    /// </summary>
    /// <param name="value">
    ///   A signed number.
    /// </param>
    /// <returns>
    ///   A number that indicates the sign of value, as shown in the following table.
    ///
    ///   Value: -1, Meaning: value is less than zero.
    ///   Value: 0, Meaning: value is equal to zero, positive zero, or negative zero.
    ///   Value: 1, Meaning: value is greater than zero.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Sign(int value) {
        return Math.Sign(value);
    }

    /// <summary>
    ///   Returns a value indicating the sign of a short.
    /// </summary>
    /// <param name="value">
    ///   A signed number.
    /// </param>
    /// <returns>
    ///   A number that indicates the sign of value, as shown in the following table.
    ///
    ///   Value: -1, Meaning: value is less than zero.
    ///   Value: 0, Meaning: value is equal to zero, positive zero, or negative zero.
    ///   Value: 1, Meaning: value is greater than zero.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Sign(short value) {
        return Math.Sign(value);
    }

    /// <summary>
    ///   Returns a value indicating the sign of a sbyte.
    /// </summary>
    /// <param name="value">
    ///   A signed number.
    /// </param>
    /// <returns>
    ///   A number that indicates the sign of value, as shown in the following table.
    ///
    ///   Value: -1, Meaning: value is less than zero.
    ///   Value: 0, Meaning: value is equal to zero, positive zero, or negative zero.
    ///   Value: 1, Meaning: value is greater than zero.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Sign(sbyte value) {
        return Math.Sign(value);
    }

    /// <summary>
    /// Rotates the low loopBits bits of a byte. A positive shift rotates right and a negative shift
    /// rotates left. With loopBits 8, rotating 0b0000_0001 right by 1 gives 0b1000_0000.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte BitShiftWrapped(byte value, int rightShiftBits, int loopBits = 8) {
        // The width is checked here against the byte size, because the uint overload would
        // otherwise accept widths up to 32 that a byte cannot hold.
        if (loopBits < 0 || loopBits > 8) { throw new ArgumentOutOfRangeException(nameof(loopBits)); }

        // Widening to uint leaves the upper 24 bits zero. Those bits sit outside the rotated
        // window and are dropped again by the cast back to byte.
        return (byte)BitShiftWrapped((uint)value, rightShiftBits, loopBits);
    }

    /// <summary>
    /// Rotates the low loopBits bits of the sbyte's two's-complement pattern. The sign bit takes
    /// part in the rotation like any other bit when loopBits is 8.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte BitShiftWrapped(sbyte value, int rightShiftBits, int loopBits = 8) {
        if (loopBits < 0 || loopBits > 8) { throw new ArgumentOutOfRangeException(nameof(loopBits)); }

        // The (uint) cast sign-extends negative values, so bits 8 to 31 become ones. They lie
        // outside the window, are passed through unchanged by the "not" term, and are discarded by
        // the sbyte cast. For example, -128 (0x80) rotated right by 7 with loopBits 8 gives 1.
        return (sbyte)BitShiftWrapped((uint)value, rightShiftBits, loopBits);
    }

    /// <summary>
    /// Rotates the low loopBits bits of a ushort. Widths above 16 are rejected here, before
    /// widening to uint.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort BitShiftWrapped(ushort value, int rightShiftBits, int loopBits = 16) {
        if (loopBits < 0 || loopBits > 16) { throw new ArgumentOutOfRangeException(nameof(loopBits)); }

        return (ushort)BitShiftWrapped((uint)value, rightShiftBits, loopBits);
    }

    /// <summary>
    /// Rotates the low loopBits bits of a short's two's-complement pattern.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short BitShiftWrapped(short value, int rightShiftBits, int loopBits = 16) {
        if (loopBits < 0 || loopBits > 16) { throw new ArgumentOutOfRangeException(nameof(loopBits)); }

        // Sign extension from the uint cast only touches bits at or above position 16. Those bits
        // are kept by the "not" term and then dropped by the short cast.
        return (short)BitShiftWrapped((uint)value, rightShiftBits, loopBits);
    }

    /// <summary>
    /// There is no width check here; it happens in the uint overload, which throws for loopBits
    /// outside 0 to 32.
    /// </summary>
    public static int BitShiftWrapped(int value, int rightShiftBits, int loopBits = 32) {
        return (int)BitShiftWrapped((uint)value, rightShiftBits, loopBits);
    }

    /// <summary>
    /// Rotates the low loopBits bits of value and leaves the bits above that width untouched. A
    /// positive rightShiftBits rotates right, a negative one rotates left, and zero returns the
    /// value unchanged.
    /// </summary>
    public static uint BitShiftWrapped(uint value, int rightShiftBits, int loopBits = 32) {
        if (loopBits < 0 || loopBits > 32) { throw new ArgumentOutOfRangeException(nameof(loopBits)); }

        if (rightShiftBits > 0) {
            // The shift is reduced into the window so the mask and shift counts below stay within
            // the width.
            rightShiftBits = Wrap(rightShiftBits, loopBits);

            // C# masks a uint shift count to 5 bits, so 1U << 32 equals 1 and would give a mask of
            // 0. The full width therefore needs this separate case.
            uint leftMask = loopBits == 32 ? uint.MaxValue : ((1U << loopBits) - 1U);
            // Selects the low bits that fall off the right end and must reappear at the top of the
            // window. For a shift of 3 this mask is 0b111.
            uint rightMask = ((1U << rightShiftBits) - 1U);

            // These are the window bits that move down. Anything above the window is excluded by
            // the mask before shifting.
            uint left = (value & leftMask) >> rightShiftBits;
            // The bits that dropped off the bottom are re-entered at the top of the window. With
            // width 8 and a shift of 3, bits 0 to 2 move to bits 5 to 7.
            uint right = (value & rightMask) << (loopBits - rightShiftBits);
            // The bits outside the window are kept in place, so a rotation never alters the upper
            // part of value.
            uint not = (value & ~leftMask);

            return left | right | not;
        } else if (rightShiftBits < 0) {
            // A negative right shift is handled as a left shift by the same wrapped amount.
            int leftShiftBits = Wrap(-rightShiftBits, loopBits);
            uint leftMask = loopBits == 32 ? uint.MaxValue : ((1U << loopBits) - 1U);
            // Selects the top leftShiftBits bits of the window, which overflow on a left shift.
            // With width 8 and a shift of 1 this mask is 0x80.
            uint rightMask = (((1U << leftShiftBits) - 1U) << (loopBits - leftShiftBits));

            // The & leftMask removes bits pushed past the window, including any that would spill
            // into the upper part of value. For width 8 and value 0x80 shifted by 1, this gives 0.
            uint left = (value << leftShiftBits) & leftMask;
            // The overflowed top bits come back at the bottom: 0x80 >> 7 gives 1, so 0x80 rotated
            // left by 1 in 8 bits is 0x01.
            uint right = (value & rightMask) >> (loopBits - leftShiftBits);
            uint not = (value & ~leftMask);

            return left | right | not;
        }
        return value;
    }

    /// <summary>
    /// The default width here is 32, not 64. With the default, only the low 32 bits rotate and the
    /// high 32 bits pass through unchanged.
    /// </summary>
    public static long BitShiftWrapped(long value, int rightShiftBits, int loopBits = 32) {
        // A negative long is reinterpreted through ulong bit for bit. The ulong overload checks
        // loopBits against 0 to 64.
        return (long)BitShiftWrapped((ulong)value, rightShiftBits, loopBits);
    }

    /// <summary>
    /// This is the 64-bit form of the uint rotation and follows the same rules. Bits at or above
    /// loopBits are kept unchanged.
    /// </summary>
    public static ulong BitShiftWrapped(ulong value, int rightShiftBits, int loopBits = 64) {
        if (loopBits < 0 || loopBits > 64) { throw new ArgumentOutOfRangeException(nameof(loopBits)); }

        if (rightShiftBits > 0) {
            rightShiftBits = Wrap(rightShiftBits, loopBits);

            // A ulong shift count is masked to 6 bits, so 1UL << 64 equals 1. The full 64-bit
            // width therefore needs its own all-ones mask.
            ulong leftMask = loopBits == 64 ? ulong.MaxValue : ((1UL << loopBits) - 1UL);
            ulong rightMask = ((1UL << rightShiftBits) - 1UL);


            ulong left = (value & leftMask) >> rightShiftBits;
            // The bits that fall off the low end are placed at the top of the loopBits window.
            ulong right = (value & rightMask) << (loopBits - rightShiftBits);
            // The bits above the window are preserved unchanged.
            ulong not = (value & ~leftMask);

            return left | right | not;
        } else if (rightShiftBits < 0) {
            int leftShiftBits = Wrap(-rightShiftBits, loopBits);
            ulong leftMask = loopBits == 64 ? ulong.MaxValue : ((1UL << loopBits) - 1UL);
            // Selects the top leftShiftBits bits of the window, which wrap around to the bottom on
            // a left rotation.
            ulong rightMask = (((1UL << leftShiftBits) - 1UL) << (loopBits - leftShiftBits));

            // The masking drops bits shifted past the window so they cannot overwrite the
            // preserved upper bits.
            ulong left = (value << leftShiftBits) & leftMask;
            ulong right = (value & rightMask) >> (loopBits - leftShiftBits);
            ulong not = (value & ~leftMask);

            return left | right | not;
        }
        return value;
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Clamp(double value, double min, double max) {
        // Math.Clamp throws ArgumentException when min is greater than max. A NaN value is
        // returned as NaN.
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Clamp(double value, Range<double> range) {
        // Range.Min and Range.Max are passed as the bounds, so the min <= max rule of Math.Clamp
        // applies to them too.
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Clamp(float value, float min, float max) {
        // Throws ArgumentException when min is greater than max.
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Clamp(float value, Range<float> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Clamp(long value, long min, long max) {
        // Throws ArgumentException when min is greater than max.
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long Clamp(long value, Range<long> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong Clamp(ulong value, ulong min, ulong max) {
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong Clamp(ulong value, Range<ulong> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Clamp(int value, int min, int max) {
        // Throws ArgumentException when min is greater than max. Equal bounds return that bound
        // for any value.
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Clamp(int value, Range<int> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Clamp(uint value, uint min, uint max) {
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Clamp(uint value, Range<uint> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Clamp(short value, short min, short max) {
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Clamp(short value, Range<short> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Clamp(ushort value, ushort min, ushort max) {
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ushort Clamp(ushort value, Range<ushort> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Clamp(byte value, byte min, byte max) {
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte Clamp(byte value, Range<byte> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="min">The lower limit of the value to be restrained.</param>
    /// <param name="max">The upper limit of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Clamp(sbyte value, sbyte min, sbyte max) {
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    ///   Ensures a value falls between a minimum and maximum range.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <param name="range">The limits of the value to be restrained.</param>
    /// <returns>Returns the new value remaining inside the range.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static sbyte Clamp(sbyte value, Range<sbyte> range) {
        return Clamp(value, range.Min, range.Max);
    }

    /// <summary>
    ///   Ensures a value falls between 0 and 1.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <returns>Returns the new value remaining inside the range 0 to 1.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Clamp01(double value) {
        // NaN passes through unchanged, because a NaN compares false against both bounds.
        return Math.Clamp(value, 0, 1);
    }

    /// <summary>
    ///   Ensures a value falls between 0 and 1.
    /// </summary>
    /// <param name="value">The value to restrain.</param>
    /// <returns>Returns the new value remaining inside the range 0 to 1.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Clamp01(float value) {
        // The integer literals convert to float, so this calls the float overload of Math.Clamp.
        return Math.Clamp(value, 0, 1);
    }
}
