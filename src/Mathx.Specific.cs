using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using static System.BitConverter;
using static System.MathF;

namespace Ixmeno;

public static partial class Mathx {
    /// <summary>
    ///   Returns the square root of a specified number.
    /// </summary>
    /// <param name="value">
    ///   The number whose square root is to be found.
    /// </param>
    /// <returns>
    ///   One of the values in the following table.
    ///
    ///   value parameter: Zero or positive, Return Value: The positive square root of d.
    ///
    ///   value parameter: Negative, However, in .NET Core and in .NET Framework apps that target .NET Framework 4 and later, the method returns NaN.
    ///
    ///   value parameter: Equals <see cref="double.NaN" />, Return Value: Equals <see cref="double.NaN" />
    ///
    ///   value parameter: Equals <see cref="double.PositiveInfinity" />, Return Value: Equals <see cref="double.PositiveInfinity" />
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Sqrt(double value) {
        return Math.Sqrt(value);
    }

    /// <summary>
    ///   Returns the square root of a specified number.
    /// </summary>
    /// <param name="value">
    ///   The number whose square root is to be found.
    /// </param>
    /// <returns>
    ///   One of the values in the following table.
    ///
    ///   value parameter: Zero or positive, Return Value: The positive square root of d.
    ///
    ///   value parameter: Negative, However, in .NET Core and in .NET Framework apps that target .NET Framework 4 and later, the method returns NaN.
    ///
    ///   value parameter: Equals <see cref="float.NaN" />, Return Value: Equals <see cref="float.NaN" />
    ///
    ///   value parameter: Equals <see cref="float.PositiveInfinity" />, Return Value: Equals <see cref="float.PositiveInfinity" />
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Sqrt(float value) {
        return MathF.Sqrt(value);
    }

    /// <summary>
    ///   Returns the real cube root of a specified number.
    /// </summary>
    /// <param name="value">
    ///   The number whose cube root is to be found.
    /// </param>
    /// <returns>
    ///   One of the values in the following table.
    ///
    ///   value parameter: Zero or positive, Return Value: The positive cube root of value.
    ///
    ///   value parameter: Negative, Return Value: A negative number whose cube is value.
    ///
    ///   value parameter: Equals <see cref="double.NaN" />, Return Value: Equals <see cref="double.NaN" />
    ///
    ///   value parameter: Equals <see cref="double.NegativeInfinity" />, Return Value: Equals <see cref="double.NegativeInfinity" />
    ///
    ///   value parameter: Equals <see cref="double.PositiveInfinity" />, Return Value: Equals <see cref="double.PositiveInfinity" />
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static double Cbrt(double value) {
        // Cbrt first makes an estimate from the exponent bits, then refines it with a polynomial
        // and a single Newton step.
        double t = 0;
        
        // split value into its high and low words
        __extractWords(out int hx, out int lx, ref value);

        // Sign.
        int sign = hx & unchecked((int)0x80000000); 
        
        // Get rid of all the sign bits.
        hx ^= sign;

        // With the sign removed, a high word at or above this value has an all-ones exponent,
        // meaning NaN or infinity. value + value returns NaN for NaN and keeps the infinity with
        // its sign.
        if (hx >= 0x7ff00000) {
            // Cbrt(NaN, INF) is itself
            return value + value;
        }


        // Rough cbrt to 5 bits
        if (hx < 0x00100000) {
            // Zero or subnormal?
            if ((hx | lx) == 0) {
                // cbrt(+-0) is itself
                return value;
            }

            // set t to 2^54
            __setHighWord(ref t, 0x43500000);

            // scale subnormal x into normal since x is a subnormal at this point
            t *= value;

            // After scaling by 2^54 the value is normal. Its exponent is 54 higher, so the
            // constant added after dividing by 3 differs from the normal path to take out the
            // extra 18 in the cube root's exponent.
            int highWord = __getHighWord(ref t);
            // Dividing the unsigned high word by 3 roughly divides the exponent by 3. The added
            // constant restores the exponent bias, and the sign bit is put back so negative inputs
            // give negative roots.
            t = __insertWords(sign | ((highWord & int.MaxValue) / 3 + 696219795), 0);
        } else {
            // Same estimate for normal inputs: the high word divided by 3 plus a bias correction.
            // The low word is zero, so the estimate is only about 5 bits accurate.
            t = __insertWords(sign | ((hx / 3) + 715094163), 0);
        }

        // new cbrt to 23 bits
        var r = t * t * (t / value);

        // This polynomial in r = t^3 / value moves t toward the true root, to about 23 bits.
        t = t * (1.87595182427177 + (r * (-1.8849797954337717 + (r * 1.6214297201053545))) + ((r * r * r) * (-0.758397934778766 + (r * 0.14599619288661245))));

        // chop the mantissa
        long tLong = DoubleToInt64Bits(t);
        // Rounds t to nearest and clears the low 30 bits, leaving about 22 significant bits. This
        // keeps t * t exact in the Newton step below.
        t = Int64BitsToDouble(tLong + 0x80000000 & unchecked((long)0xffffffffc0000000));

        // one step Newton iteration to 53 bits with error less than 0.667ulps
        double s = t * t;

        // These lines do one Newton step for t^3 = value, written as a small correction to t to
        // limit rounding error.
        r = value / s;
        double w = t + t;
        r = (r - t) / (w + r);
        // The correction r is small, so adding t * r changes only the low bits of the result.
        t += (t * r);

        return t;
    }

    /// <summary>
    ///   Returns e raised to the specified power.
    ///
    ///   This functions avoids over and under-flowing.
    /// </summary>
    /// <remarks>
    ///   From FreeBSD (ExpD).
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static double Exp(double value) {
        // Exp reduces value to r + k * ln2 with |r| <= 0.5 ln2. It computes e^r and then scales by
        // 2^k.
        double hi = 0;
        double lo = 0;
        double twopk;
        double twoToK;

        // expm1 allows us to preserve a tiny bit more precision even in exp,
        // so use expm1 value instead of the original algorithm's rational approximation.
        double fromExpM1;
        // k stays 0 for arguments that need no reduction.
        int k = 0;

        // Only the high word is compared in the range tests, so each threshold is exact to within
        // the low 32 bits of the mantissa.
        uint hx = (uint)__getHighWord(ref value);                   // high word of value
        int sign = (int)hx >>> 31 & 1;              // sign bit of value
        hx &= 0x7fffffff;                                   // high word of |value|

        // filter out non-finite argument
        if (hx >= 0x40862E42)                               // if |value| >= 709.78...
        {
            // An all-ones exponent means infinity or NaN. A nonzero mantissa in either word means
            // NaN.
            if (hx >= 0x7ff00000) {
                uint lx = (uint)__getLowWord(ref value);
                if ((hx & 0xFFFFF | lx) != 0) {
                    return value + value;                   // NaN
                }
                // e^+Inf is +Inf and e^-Inf is 0.
                return sign == 0 ? value : 0.0;             // value is ±Inf
            }
            // Above ln(double.MaxValue), about 709.78, the result cannot be represented, so it
            // returns +Infinity.
            if (value > 7.09782712893383973096e+02) {
                return double.PositiveInfinity;             // overflow
            }
            // Below about -745.13 even the smallest subnormal is out of reach, so it returns 0.
            if (value < -7.45133219101941108420e+02) {
                return 0.0;                                 // underflow
            }
        }

        // argument reduction
        if (value == 1.0) {
            // Returns the constant E directly, so Exp(1.0) matches E exactly.
            return E;
        }

        // For |value| above 0.5 ln2, a reduction is needed. Between 0.5 ln2 and 1.5 ln2 k is ±1,
        // so the general multiply is skipped.
        if (hx > 0x3FD62E42) {     // if  |value| > 0.5 ln2 
            if (hx < 0x3FF0A2B2) {   // and |value| < 1.5 ln2 
                // ln2 is split into a high part with trailing zero bits and a tiny low part, so
                // value - ln2hi is exact.
                hi = value - (sign == 0 ? 6.93147180369123816490e-01 : -6.93147180369123816490e-01);
                lo = sign == 0 ? 1.90821492927058770002e-10 : -1.90821492927058770002e-10;
                // Gives k = 1 for positive value and -1 for negative value.
                k = 1 - sign - sign;
            }
            else {
                // Multiplies by 1/ln2, then truncates after adding ±0.5, which rounds to the
                // nearest k. For value 10 this gives k = 14.
                k = (int)(1.4426950408889634074 * value + (sign == 0 ? 0.5 : -0.5));
                twopk = k;

                // Because ln2hi has trailing zero bits, k * ln2hi is exact for the k values that
                // reach here.
                hi = value - twopk * 6.93147180369123816490e-01; // t*ln2HI is exact here
                lo = twopk * 1.90821492927058770002e-10;
            }

            // The reduced argument r now lies within about ±0.5 ln2. hi and lo are kept for the
            // final reconstruction.
            value = hi - lo;
        }
        // value is small (|value| < 2^-28) so return 1 + value.
        else if (hx < 0x3E300000) {
            // This test is always true for finite value. It returns 1 + value, which is exact to
            // double precision when |value| < 2^-28.
            if (1.0e+300 + value > 1) {
                return 1.0 + value;
            }
        }
        // value is not small but k == 0
        else {
            // 0.5 ln2 >= |value| >= 2^-28, so e^value is computed directly without scaling.
            k = 0;
        }

        // twopk is reused here to hold r squared for the polynomial.
        twopk = value * value;
        if (k >= -1021) {
            // Builds 2^k by placing k + 1023 in the exponent field. For k = 3 the high word is
            // 0x40200000, which is 8.0.
            twoToK = __insertWords(0x3FF00000 + (k << 20), 0);
        }
        else {
            // For k below -1021, 2^k would be subnormal and cannot be built this way. The code
            // builds 2^(k + 1000) instead and applies 2^-1000 at the end.
            twoToK = __insertWords(0x3FF00000 + (k + 1000 << 20), 0);
        }

        // This polynomial in r^2 approximates the quantity that the rational form of e^r below
        // needs.
        fromExpM1 = value - twopk * (1.66666666666666019037e-01 + twopk * (-2.77777777770155933842e-03 + twopk * (6.61375632143793436117e-05 + twopk * (-1.65339022054652515390e-06 + twopk * 4.13813679705723846039e-08))));

        // Special cases where the arithmetic yields a NaN or INF or subnormal value.
        if (k == 0) {
            // With k == 0 there is no lo term and no scaling, so e^r is returned directly.
            return 1.0 - (value * fromExpM1 / (fromExpM1 - 2.0) - value);
        }

        // Computes e^r with the lo correction folded in before scaling by 2^k.
        var y = 1.0 - (lo - value * fromExpM1 / (2.0 - fromExpM1) - hi);

        if (k >= -1021) {
            // When k is 1024, 2^k is not representable as a double. The code multiplies by 2 and
            // then by 2^1023, which stays finite whenever the true result does.
            if (k == 1024) {
                // exp(Double.MAX_EXP) compute 1 / 2.0 * 2.0 ^ (Double.MAX_EXP + 1) to avoid overflow
                return y * 2.0 * 8.98846567431157953864652595394e+307; 
            }

            return y * twoToK;
        }

        // Applies the 2^-1000 left out of twoToK, so the result can reach the subnormal range
        // gradually.
        return y * twoToK * 9.33263618503218878990e-302;      // 2^-1000
    }

    /// <summary>
    ///   Returns e raised to the specified power.
    ///
    ///   This functions avoids over and under-flowing.
    /// </summary>
    /// <remarks>
    ///   From FreeBSD (ExpF).
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static float Exp(float value) {
        // This is the float version of the double Exp above, using float constants and thresholds.
        float hi = 0f;
        float lo = 0f;
        float twopk;
        float twoToK;
        float y;

        // expm1 allows us to preserve a tiny bit more precision even in exp,
        // so use expm1 value instead of the original algorithm's rational approximation.
        float fromExpM1;
        int k = 0;

        uint hx = (uint)SingleToInt32Bits(value);                 // bits of value
        int sign = (int)hx >>> 31 & 1;            // sign bit of value
        hx &= 0x7fffffff;                                   // bits of |value|

        // filter out non-finite argument
        if (hx >= 0x42B17218)                   // if  |value| >= 88.722168 
        {
            // Bits above the infinity pattern are NaN. value + value returns that NaN.
            if (hx > 0x7f800000) {             // NaN
                return value + value;
            }

            if (hx == 0x7f800000) {           // exp(+-inf) = {inf, 0}
                return sign == 0 ? value : 0.0f;
            }

            // This is close to ln(float.MaxValue). Larger inputs overflow to +Infinity.
            if (value > 8.8721679688e+01f) {   // Overflow.
                return float.PositiveInfinity;
            }

            // Below about -103.97 the result is smaller than the least subnormal float, so it
            // returns 0.
            if (value < -1.0397208405e+02f) {   // Underflow.
                return 0f;
            }
        }

        if (hx > 0x3eb17218) {      // if |value| > 0.5 ln2 
            if (hx < 0x3F851592) {    // && |value| < 1.5 ln2 
                // This float ln2 high part has trailing zero bits, so value - ln2hi is exact in
                // single precision.
                hi = value - (sign == 0 ? 0.693145751953125f : -0.693145751953125f);
                lo = sign == 0 ? 1.428606765330187045e-06f : -1.428606765330187045e-06f;
                k = 1 - sign - sign;
            }
            else {
                // Truncating after adding ±0.5 rounds value / ln2 to the nearest integer k.
                k = (int)(1.442695022f * value + (sign == 0 ? 0.5f : -0.5f));
                twopk = k;
                hi = value - twopk * 0.693145751953125f;
                lo = twopk * 1.428606765330187045e-06f;
            }

            value = hi - lo;
        }
        // When |value|<2^-13, unnecessary to compute the main path.
        else if (hx < 0x39000000) {
            // Always true for finite value. For |value| < 2^-13, 1 + value already has full float
            // precision.
            if (1.0e+30f + value > 1f) {
                return 1.0f + value;
            }
        }
        // value is not small but k==0 
        else {
            k = 0;
        }

        twopk = value * value;
        if (k >= -125) {
            // Builds 2^k by placing k + 127 in the float exponent field. For k = 1 this gives
            // 2.0f.
            twoToK = Int32BitsToSingle(0x3F800000 + (k << 23));
        }
        else {
            // 2^k would be subnormal here, so 2^(k + 100) is built instead and 2^-100 is applied
            // at the end.
            twoToK = Int32BitsToSingle(0x3F800000 + (k + 100 << 23));
        }

        // A two-term polynomial is enough for the 24-bit float mantissa.
        fromExpM1 = value - twopk * (1.6666625440e-1f - twopk * 2.7667332106e-3f);

        // Special cases where the arithmetic yields a NaN or INF or subnormal value.
        if (k == 0) {
            return 1.0f - (value * fromExpM1 / (fromExpM1 - 2.0f) - value);
        }

        y = 1.0f - (lo - value * fromExpM1 / (2.0f - fromExpM1) - hi);

        if (k >= -125) {
            // When k is 128, 2^k overflows a float. The code multiplies by 2 and then by 2^127
            // instead.
            if (k == 128) {
                // exp(Single.MAX_EXP) compute 1 / 2.0f * 2.0f ^ (Single.MAX_EXP + 1) to avoid overflow
                return y * 2.0f * 1.7014117331926442990585209174225846272e+38f; 
            }

            return y * twoToK;
        }

        // The constant is 2^-100, which undoes the +100 added when twoToK was built.
        return y * twoToK * 7.888609052e-31f;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Pow(double x, double y) {
        return Math.Pow(x, y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Pow(float x, float y) {
        return MathF.Pow(x, y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Cos(double radians) {
        return Math.Cos(radians);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Cos(float radians) {
        return MathF.Cos(radians);
    }

    /// <summary>
    ///   Returns the sine and the cosine of an angle in one call. Note the order: sine first.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SinCos(float radians, out float sin, out float cos) {
        (sin, cos) = MathF.SinCos(radians);
    }

    /// <summary>
    ///   Returns the largest float that compares less than value: 360 gives 359.99997.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float BitDecrement(float value) {
        return MathF.BitDecrement(value);
    }

    // fdlibm reads and writes a double as two 32-bit words: the high word holds the sign, the
    // exponent and the top 20 mantissa bits, the low word the remaining 32 mantissa bits.

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __extractWords(out int hi, out int lo, ref double value) {
        long bits = DoubleToInt64Bits(value);
        hi = (int)(bits >> 32);
        lo = (int)bits;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int __getHighWord(ref double value) {
        return (int)(DoubleToInt64Bits(value) >> 32);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int __getLowWord(ref double value) {
        return (int)DoubleToInt64Bits(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __setHighWord(ref double value, int hi) {
        value = __insertWords(hi, __getLowWord(ref value));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __setLowWord(ref double value, int lo) {
        value = __insertWords(__getHighWord(ref value), lo);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double __insertWords(int hi, int lo) {
        return Int64BitsToDouble(((long)hi << 32) | (uint)lo);
    }

    /// <summary>
    ///   fdlibm k_log.h: for f = x - 1 with x reduced to [sqrt(2)/2, sqrt(2)], returns
    ///   log(1 + f) - f + f*f/2 through s = f/(2+f) and a degree-14 polynomial in s. The callers
    ///   add the -f*f/2 and f parts themselves, split for extra precision.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double __k_log1p(double f) {
        double s = f / (2.0 + f);
        double z = s * s;
        double w = z * z;
        double t1 = w * (3.999999999940941908e-01 + w * (2.222219843214978396e-01 + w * 1.531383769920937332e-01));
        double t2 = z * (6.666666666666735130e-01 + w * (2.857142874366239149e-01 + w * (1.818357216161805012e-01 + w * 1.479819860511658591e-01)));
        double R = t2 + t1;
        double hfsq = 0.5 * f * f;
        return s * (hfsq + R);
    }

    /// <summary>
    ///   fdlibm k_logf.h: the float form of <see cref="__k_log1p" />, with a shorter polynomial.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float __k_log1pf(float f) {
        float s = f / (2.0f + f);
        float z = s * s;
        float w = z * z;
        float t1 = w * (0.400009722f + w * 0.242790788f);
        float t2 = z * (0.666666627f + w * 0.284987867f);
        float R = t2 + t1;
        float hfsq = 0.5f * f * f;
        return s * (hfsq + R);
    }
}
