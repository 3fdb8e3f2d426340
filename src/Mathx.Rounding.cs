/*
 * Rounds numbers to a multiple of a positive step, both up and down, for every built-in numeric
 * type from byte to double. It also forwards the common rounding, truncation, remainder and
 * division calls to Math and MathF, and adds floor division for int and long. The floating
 * overloads of the multiple helpers divide, round the quotient with this class's own Floor or
 * Ceiling, and scale back. The integer overloads use only integer division, moving the numerator
 * first so that truncation toward zero lands on the wanted side. Every Mathx method here is marked
 * AggressiveInlining and keeps no state, and Ordered pairs a value with a key, equating on both
 * but comparing on the key alone.
 */
namespace Ixmeno
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Ixmeno.PortableHashing;
    using Ixmeno.Serialization;

    public static partial class Mathx
    {

        /// <summary>
        /// Rounds up to the nearest multiple: 7.2 with 2.5 gives 7.2 / 2.5 = 2.88, ceiling 3, times
        /// 2.5 = 7.5. The division and the product each round, so the result can differ from the
        /// exact multiple in its last bits. A zero or negative step throws. A NaN step passes the
        /// check, because every comparison with NaN is false, and the result is NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double MultipleCeiling(
            double value,
            double multipleOf
        )
        {
            if (multipleOf <= 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return Ceiling(value / multipleOf) * multipleOf;
        }

        /// <summary>
        /// Same steps in single precision through the float Ceiling overload, so rounding error
        /// shows at smaller magnitudes than in the double version.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float MultipleCeiling(
            float value,
            float multipleOf
        )
        {
            if (multipleOf <= 0f)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return Ceiling(value / multipleOf) * multipleOf;
        }

        /// <summary>
        /// Integer division truncates toward zero, which already rounds a negative quotient up.
        /// Only non-negative values need the bump of multipleOf - 1 before dividing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long MultipleCeiling(
            long value,
            long multipleOf
        )
        {
            if (multipleOf <= 0L)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            if (value >= 0L)
            {
                // For 7 and 5, (7 + 4) / 5 = 2, giving 10. An exact 10 gives 14 / 5 = 2, so it
                // stays 10.
                return ((value + multipleOf - 1L) / multipleOf) * multipleOf;
            }
            else
            {
                // For -7 and 5, -7 / 5 truncates to -1, giving -5, the nearest multiple at or
                // above -7.
                return (value / multipleOf) * multipleOf;
            }
        }

        /// <summary>
        /// Unsigned values are never negative, so one formula serves every input; the &lt;= check
        /// can only catch zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ulong MultipleCeiling(
            ulong value,
            ulong multipleOf
        )
        {
            if (multipleOf <= 0ul)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return ((value + multipleOf - 1ul) / multipleOf) * multipleOf;
        }

        /// <summary>
        /// Same branch rule as the long overload, in 32-bit arithmetic.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int MultipleCeiling(
            int value,
            int multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            if (value >= 0)
            {
                return ((value + multipleOf - 1) / multipleOf) * multipleOf;
            }
            else
            {
                return (value / multipleOf) * multipleOf;
            }
        }

        /// <summary>
        /// Unsigned, so it uses the single non-negative formula, as in the ulong overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint MultipleCeiling(
            uint value,
            uint multipleOf
        )
        {
            if (multipleOf <= 0u)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return ((value + multipleOf - 1u) / multipleOf) * multipleOf;
        }

        /// <summary>
        /// C# promotes short operands to int, so the sum and product are formed in int. The
        /// unchecked cast then keeps the low 16 bits, so a rounded result beyond short's range
        /// wraps instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short MultipleCeiling(
            short value,
            short multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            if (value >= 0)
            {
                // value + multipleOf - 1 is at most 32767 + 32766, well inside int, so only the
                // final cast can change the value.
                return unchecked((short)(((value + multipleOf - 1) / multipleOf) * multipleOf));
            }
            else
            {
                return unchecked((short)((value / multipleOf) * multipleOf));
            }
        }

        /// <summary>
        /// Computed in int after promotion. For 65535 and 10 the multiple 65540 is formed, and the
        /// cast wraps it to 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort MultipleCeiling(
            ushort value,
            ushort multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return unchecked((ushort)(((value + multipleOf - 1) / multipleOf) * multipleOf));
        }

        /// <summary>
        /// Same as the short overload with an 8-bit cast: for 127 and 10, the value 130 wraps to
        /// -126.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static sbyte MultipleCeiling(
            sbyte value,
            sbyte multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            if (value >= 0)
            {
                return unchecked((sbyte)(((value + multipleOf - 1) / multipleOf) * multipleOf));
            }
            else
            {
                return unchecked((sbyte)((value / multipleOf) * multipleOf));
            }
        }

        /// <summary>
        /// For 255 and 10, (255 + 9) / 10 = 26, so 260 is produced in int and the unchecked cast
        /// keeps 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte MultipleCeiling(
            byte value,
            byte multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return unchecked((byte)(((value + multipleOf - 1) / multipleOf) * multipleOf));
        }

        /// <summary>
        /// Rounds down to the nearest multiple: -7.2 with 2.5 gives -2.88, floor -3, so -7.5. The
        /// same rounding and NaN behaviour as the double ceiling version applies.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double MultipleFloor(
            double value,
            double multipleOf
        )
        {
            if (multipleOf <= 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return Floor(value / multipleOf) * multipleOf;
        }

        /// <summary>
        /// Single-precision counterpart, going through the float Floor overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float MultipleFloor(
            float value,
            float multipleOf
        )
        {
            if (multipleOf <= 0f)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return Floor(value / multipleOf) * multipleOf;
        }

        /// <summary>
        /// Truncation already floors a non-negative quotient. For a negative value, the numerator
        /// is first moved down by multipleOf - 1 so that truncating toward zero lands on the floor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long MultipleFloor(
            long value,
            long multipleOf
        )
        {
            if (multipleOf <= 0L)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            if (value >= 0L)
            {
                return (value / multipleOf) * multipleOf;
            }
            else
            {
                // For -7 and 5, (-7 - 5 + 1) / 5 = -11 / 5 = -2, giving -10. An exact -5 gives -9
                // / 5 = -1, so it stays -5.
                return ((value - multipleOf + 1L) / multipleOf) * multipleOf;
            }
        }

        /// <summary>
        /// For unsigned values, plain truncating division is the floor: 17 and 5 give 3 * 5 = 15.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ulong MultipleFloor(
            ulong value,
            ulong multipleOf
        )
        {
            if (multipleOf <= 0ul)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return (value / multipleOf) * multipleOf;
        }

        /// <summary>
        /// Same branch rule as the long overload, in 32-bit arithmetic.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int MultipleFloor(
            int value,
            int multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            if (value >= 0)
            {
                return (value / multipleOf) * multipleOf;
            }
            else
            {
                return ((value - multipleOf + 1) / multipleOf) * multipleOf;
            }
        }

        /// <summary>
        /// Unsigned, so plain division gives the floor, as in the ulong overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint MultipleFloor(
            uint value,
            uint multipleOf
        )
        {
            if (multipleOf <= 0u)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return (value / multipleOf) * multipleOf;
        }

        /// <summary>
        /// On the negative side the result can fall below short.MinValue and wrap through the
        /// unchecked cast. For example, -32768 with 10 gives -32770 in int, which is stored as
        /// 32766.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short MultipleFloor(
            short value,
            short multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            if (value >= 0)
            {
                return unchecked((short)((value / multipleOf) * multipleOf));
            }
            else
            {
                return unchecked((short)(((value - multipleOf + 1) / multipleOf) * multipleOf));
            }
        }

        /// <summary>
        /// The floor of an unsigned value lies between zero and the input, so the cast here never
        /// changes the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort MultipleFloor(
            ushort value,
            ushort multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return unchecked((ushort)((value / multipleOf) * multipleOf));
        }

        /// <summary>
        /// For -128 and 10, (-128 - 10 + 1) / 10 = -13 gives -130 in int, which the cast wraps to
        /// 126.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static sbyte MultipleFloor(
            sbyte value,
            sbyte multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            if (value >= 0)
            {
                return unchecked((sbyte)((value / multipleOf) * multipleOf));
            }
            else
            {
                return unchecked((sbyte)(((value - multipleOf + 1) / multipleOf) * multipleOf));
            }
        }

        /// <summary>
        /// For 200 and 30, 200 / 30 = 6 gives 180. The result never exceeds the input, so the cast
        /// keeps it unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte MultipleFloor(
            byte value,
            byte multipleOf
        )
        {
            if (multipleOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(multipleOf));
            }

            return unchecked((byte)((value / multipleOf) * multipleOf));
        }

        /// <summary>
        /// Math.Round without a mode rounds midpoints to the even neighbour: 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Round(double value)
        {
            return Math.Round(value);
        }

        /// <summary>
        /// Same ties-to-even rule in single precision.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Round(float value)
        {
            return MathF.Round(value);
        }

        /// <summary>
        /// digits counts fractional places and must lie between 0 and 15, or Math.Round throws
        /// ArgumentOutOfRangeException. Midpoints still go to the even neighbour.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Round(double value, int digits)
        {
            return Math.Round(value, digits);
        }

        /// <summary>
        /// MathF accepts 0 to 6 digits; other counts throw ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Round(float value, int digits)
        {
            return MathF.Round(value, digits);
        }

        /// <summary>
        /// The mode decides where exact halves go: with MidpointRounding.AwayFromZero, 2.5 gives 3
        /// and -2.5 gives -3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Round(double value, MidpointRounding mode)
        {
            return Math.Round(value, mode);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Round(float value, MidpointRounding mode)
        {
            return MathF.Round(value, mode);
        }

        /// <summary>
        /// Combines both controls: the digits range of Math.Round applies, and the mode settles
        /// halves at that precision.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Round(double value, int digits, MidpointRounding mode)
        {
            return Math.Round(value, digits, mode);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Round(float value, int digits, MidpointRounding mode)
        {
            return MathF.Round(value, digits, mode);
        }

        /// <summary>
        /// Drops the fraction toward zero: -2.7 gives -2 and 2.7 gives 2. For negative values this
        /// differs from Floor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Truncate(double value)
        {
            return Math.Truncate(value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Truncate(float value)
        {
            return MathF.Truncate(value);
        }

        /// <summary>
        /// Rounds toward negative infinity: -2.3 gives -3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Floor(double value)
        {
            // Called by the double MultipleFloor overload on the quotient.
            return Math.Floor(value);
        }

        /// <summary>
        /// Single-precision counterpart, called by the float MultipleFloor overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Floor(float value)
        {
            return MathF.Floor(value);
        }

        /// <summary>
        /// Rounds toward positive infinity: -2.7 gives -2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Ceiling(double value)
        {
            // Called by the double MultipleCeiling overload on the quotient.
            return Math.Ceiling(value);
        }

        /// <summary>
        /// Single-precision counterpart, called by the float MultipleCeiling overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Ceiling(float value)
        {
            return MathF.Ceiling(value);
        }

        /// <summary>
        /// Subtracts denominator times the quotient rounded to the nearest integer, with ties going
        /// to even. So 3 and 2 give 3 - 2 * 2 = -1, where the % operator would give 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double IEEERemainder(double numerator, double denominator)
        {
            return Math.IEEERemainder(numerator, denominator);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float IEEERemainder(float numerator, float denominator)
        {
            return MathF.IEEERemainder(numerator, denominator);
        }

        /// <summary>
        /// Widens before multiplying, so the full product fits: 100000 * 100000 gives 10000000000,
        /// which an int cannot hold.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long BigMul(int value1, int value2)
        {
            return Math.BigMul(value1, value2);
        }

        /// <summary>
        /// The quotient truncates toward zero and the remainder takes the numerator's sign: -7 and
        /// 2 give -3 with remainder -1. A zero denominator throws DivideByZeroException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int DivRem(int numerator, int denominator, out int remainder)
        {
            return Math.DivRem(numerator, denominator, out remainder);
        }

        /// <summary>
        /// 64-bit form with the same truncation and remainder-sign rules.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long DivRem(long numerator, long denominator, out long remainder)
        {
            return Math.DivRem(numerator, denominator, out remainder);
        }

        /// <summary>
        /// Floors the quotient when the numerator is negative. Truncation gives the first value,
        /// and if multiplying back misses the numerator there was a remainder, so one is
        /// subtracted. -7 and 2 give -3, then -4, while -6 and 2 stay -3. The correction applies
        /// only to a negative numerator, and a zero denominator throws from the division.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int DivRoundDown(int numerator, int denoninator)
        {
            int val = numerator / denoninator;

            // denoninator * val equals the numerator exactly when the division left no remainder.
            if ((numerator < 0) && (numerator != denoninator * val))
            {
                return val - 1;
            }

            return val;
        }

        /// <summary>
        /// 64-bit form of the same floor correction: -9 and 4 truncate to -2, and since 4 * -2 = -8
        /// misses -9, the result is -3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long DivRoundDown(long numerator, long denoninator)
        {
            long val = numerator / denoninator;

            if ((numerator < 0) && (numerator != denoninator * val))
            {
                return val - 1L;
            }

            return val;
        }

        /// <summary>
        /// Fixed constant tables shared by all callers. readonly fixes each array reference, not
        /// its elements.
        /// </summary>
        private static readonly int[] init_jk = new int[] { 3, 4, 4, 6 };

        private static readonly int[] ipio2 = new int[] {
            10680707, 7228996, 1387004, 2578385, 16069853,
            12639074, 9804092, 4427841, 16666979, 11263675,
            12935607, 2387514, 4345298, 14681673, 3074569,
            13734428, 16653803, 1880361, 10960616, 8533493,
            3062596, 8710556, 7349940, 6258241, 3772886,
            3769171, 3798172, 8675211, 12450088, 3874808,
            9961438, 366607, 15675153, 9132554, 7151469,
            3571407, 2607881, 12013382, 4155038, 6285869,
            7677882, 13102053, 15825725, 473591, 9065106,
            15363067, 6271263, 9264392, 5636912, 4652155,
            7056368, 13614112, 10155062, 1944035, 9527646,
            15080200, 6658437, 6231200, 6832269, 16767104,
            5075751, 3212806, 1398474, 7579849, 6349435,
            12618859, 4703257, 12806093, 14477321, 2786137,
            12875403, 9837734, 14528324, 13719321, 343717,
            16713477, 4161075, 15217346, 14569368, 3308987,
            12795174, 15690526, 6224031, 3809077, 13300351,
            1935345, 2199676, 8135786, 16412373, 7810352,
            4406037, 12981429, 10295747, 12764333, 4279596,
            6094860, 4619654, 2978275, 10143387, 25139,
            8180404, 9938868, 13980983, 16137943, 1577123,
            16545357, 2792804, 11261808, 16284771, 5746810,
            15144215, 5654976, 14276155, 3703975, 13312804,
            7834326, 2315354, 12132096, 1772273, 14667289,
            16724383, 6954598, 6379417, 4717484, 14188414,
            12018978, 9037874, 6340582, 13485295, 603756,
            13909853, 14147094, 14564184, 9608158, 2630354,
            15238696, 5069026, 3328710, 1499912, 13336032,
            5292055, 10952179, 6021144, 3412782, 6427267,
            84099, 6000373, 8368301, 15919390, 4409928,
            13854480, 14212522, 4349870, 13525354, 10758154,
            11835859, 15902214, 8353628, 8635043, 8928353,
            7893898, 5934255, 12441455, 6530605, 13352948,
            15696269, 6799654, 4573781, 3594698, 13805608,
            9265602, 7850258, 1320452, 10176018, 12868036,
            4507080, 9548365, 15931136, 11355092, 15026473,
            1103357, 16563712, 13407262, 15650416, 16072211,
            8450540, 12838835, 2685127, 9700755, 4092353,
            11733294, 15942923, 10228360, 8069291, 10466606,
            12751431, 3093115, 7165196, 9480050, 2090859,
            9882417, 4855417, 14842177, 9035764, 9934056,
            8709858, 9908633, 7073160, 3563359, 982459,
            11835976, 7119975, 4354673, 3300749, 12064159,
            648636, 2437517, 3765495, 1836336, 68621,
            6817867, 5828140, 9480775, 190324, 2414269,
            10911223, 7489646, 15668895, 10917006, 16159156,
            5329873, 15862479, 3381280, 8276981, 6841266,
            6242013, 220480, 8358277, 2708053, 12608567,
            1103981, 3295282, 7687259, 13922638, 7230533,
            12650763, 6944042, 13985300, 10290983, 5243997,
            14367668, 12941034, 1571207, 8219465, 12199709,
            2714006, 11324614, 5510317, 7004816, 9034120,
            5272108, 12493828, 9701239, 7352563, 2620416,
            11039210, 4833894, 4055140, 8641943, 9912227,
            16618563, 9209357, 14565681, 10303890, 9203933,
            15185687, 3923720, 2832149, 10518620, 9666650,
            9572624, 14215183, 11501676, 4980699, 1019960,
            7739481, 1418594, 12307297, 12159431, 12402704,
            324306, 2585929, 16168683, 12264155, 11146250,
            3090057, 7766884, 3357449, 1741838, 11156049,
            12755741, 11464111, 1189468, 5096045, 10254893,
            9918144, 8601347, 16183305, 9191467, 10039661,
            504889, 1384460, 6013912, 12882677, 4959686,
            10865230, 13449127, 3582438, 9736875, 6832861,
            14574361, 15699062, 5409640, 3660796, 11248046,
            3216863, 10595840, 14351116, 6704484, 11994605,
            3171625, 12539479, 3866439, 12188010, 15974005,
            14652200, 3178667, 16157798, 1428228, 402170,
            1959129, 10793789, 9378647, 642358, 15286862,
            10796563, 11871027, 1747696, 11035983, 10863058,
            999179, 13465691, 7797027, 297851, 7477129,
            5482182, 14839407, 60399, 5786267, 12049092,
            12215978, 13619062, 1901265, 3010993, 12687756,
            7843267, 14305414, 10509815, 16023750, 3141804,
            10153181, 12344383, 7200464, 2082704, 11983658,
            3810723, 10137344, 9655213, 284598, 11808041,
            8290379, 10946522, 961142, 10574203, 2757142,
            2996188, 16639482, 16702345, 16629385, 7108324,
            16558342, 7372862, 1404549, 16746493, 474664,
            3368801, 8788010, 15383885, 11528115, 7237007,
            3762069, 6012721, 4773764, 1498928, 4402631,
            3498277, 13529289, 12110640, 16608447, 10616996,
            14969861, 10542426, 4681505, 13767266, 8674489,
            4809072, 14702187, 86681, 3626320, 12047646,
            12906803, 6254099, 14954589, 11087493, 12825117,
            3551905, 10794760, 13939178, 2225942, 14969231,
            7864103, 8389388, 2965645, 10538319, 10069280,
            13869747, 679215, 4389300, 13359633, 13680253,
            12704667, 12392363, 8495818, 6056456, 1529134,
            5570599, 15733887, 8783841, 6556436, 9257366,
            14597767, 2817498, 11937131, 3443067, 16708357,
            10403769, 5204584, 11020874, 5948495, 12384301,
            9984727, 9816052, 9260301, 10893856, 6248356,
            11616020, 9779328, 73932, 8838513, 11984585,
            16081087, 1140045, 7014145, 11317388, 13680818,
            4740433, 981790, 12808853, 3868323, 3489984,
            8117254, 13387232, 16394574, 13159126, 4322280,
            14574716, 14181531, 3260121, 12818340, 13916279,
            12968809, 1301232, 3947194, 4593734, 6255957,
            16104914, 13013614, 6106796, 15549454, 4341276,
            8897633, 15334697, 15980263, 13270050, 3510639,
            12967944, 9295871, 14838382, 13041072, 12650643,
            7626108, 11709803, 10317517, 8090174, 6951366,
            11128823, 14644009, 12241333, 5308599, 897762,
            2407028, 6323685, 9099380, 2888973, 792705,
            9725566, 1452289, 7764639, 12516861, 15680854,
            3571417, 1300972, 12171915, 16553924, 2598961,
            12807921, 3589524, 5679320, 11905204, 969935,
            2984210, 3430255, 9000492, 14929561, 12132566,
            11165291, 10234430, 13393681, 4852733, 16512225,
            7158670, 2918114, 8705257, 11121916, 13758191,
            13186350, 6371631, 4464952, 13162779, 720001,
            6966011, 14162991, 8696915, 9214286, 13378132,
            14439722, 14075584, 9836811, 12087322, 6591849,
            6314534, 15618623, 987519, 1160692, 16108540,
            2997300, 15645748, 13393384, 6315741, 10194535,
            15676306, 12064713, 10180705, 12343265, 13009745,
            1064664, 4747741, 14490669, 10557615, 4598817,
            14152537, 9992921, 12604574, 16418383, 16516694,
            11434469, 3547785, 2272568, 14455655, 11200597,
            3679874, 10217418, 10751313, 11613081, 972713,
            4719977, 15774309, 10979455, 9915528, 3592697,
            11768353, 4883067, 2215832, 14458688, 5588956,
            3831009, 4385639, 14654974, 6280286, 10774395,
            8039610, 10679893, 2328619, 5618241, 552537,
            8792609, 8603449, 15131529, 13934309, 4258633,
            15292159, 13242140, 9066949, 2882196, 12960211,
            13616399, 11426523, 8832327, 6439813, 3900961,
            9730348, 8872208, 8080426, 1715328, 1228611,
            9447048, 8993912, 14992552, 8117221, 12729028,
            15397926, 9070583, 12554765, 2859877, 11637565,
            752829, 14438820, 6544679, 14541161, 1676442,
            9775528, 2674280, 11857161, 2137924, 13277262,
            6521456, 2325630, 3324175, 9368999, 15160852,
            586017, 2792885, 5078639, 5314981, 11270581,
            14081922, 6413718, 144918, 10435268, 10592899,
            7204210, 8031545, 11122818, 6042219, 5973830,
            15545344, 7798994, 5633276, 5069057, 8417760
        };

        /// <summary>
        /// Four-entry double tables, with float arrays of the same length beside the atan-named
        /// ones.
        /// </summary>
        private static readonly double[] PIo2 = new double[] {
            1.57079625129699707031250000, 7.54978941586159635335e-08, 5.39030252995776476554e-15, 3.28200341580791294123e-22,
            1.27065575308067607349e-29, 1.22933308981111328932e-36, 2.73370053816464559624e-44, 2.16741683877804819444e-51
        };

        private static readonly double[] atanhi = new double[] {
            4.63647609000806093479e-01, 7.85398163397448278999e-01, 9.82793723247329054082e-01, 1.57079632679489655800e+00
        };

        private static readonly float[] atanhif = new float[] {
            4.6364760399e-01f, 7.8539812565e-01f, 9.8279368877e-01f, 1.5707962513e+00f
        };

        private static readonly double[] atanlo = new double[] {
            2.26987774529616870924e-17, 3.06161699786838301793e-17, 1.39033110312309984516e-17, 6.12323399573676603587e-17
        };

        private static readonly float[] atanlof = new float[] {
            5.0121582440e-09f, 3.7748947079e-08f, 3.4473217170e-08f, 7.5497894159e-08f
        };

    }

    /// <summary>
    /// Pairs a value with a separate ordering key. Equality and hashing use both members, but
    /// CompareTo uses only Order, so two entries with equal Order and different Value compare as 0
    /// yet are not Equal. As a mutable struct, a copy taken from a list or a readonly field won't
    /// see later sets on the original.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    [ReflectivePortableHashing(Explicit = true)]
    public struct Ordered<TValue, TOrder>
        : IEquatable<Ordered<TValue, TOrder>>, IComparable<Ordered<TValue, TOrder>>
    {

        /// <summary>
        /// Settable auto-properties. The constructor assigns both, and default(Ordered) leaves each
        /// at its type's default.
        /// </summary>
        [Serialize(InheritMember = true)]
        [PortableHash]
        public TValue Value { get; set; }

        [Serialize(InheritMember = true)]
        [PortableHash]
        public TOrder Order { get; set; }

        public Ordered(TValue value, TOrder order)
        {
            Value = value;
            Order = order;
        }

        /// <summary>
        /// Lets callers write var (value, order) = item. Being readonly, it needs no defensive copy
        /// when called on a readonly field or an in parameter.
        /// </summary>
        public readonly void Deconstruct(out TValue value, out TOrder order)
        {
            value = Value;
            order = Order;
        }

        /// <summary>
        /// EqualityComparer&lt;T&gt;.Default uses IEquatable&lt;T&gt; where the type has it and
        /// handles nulls, so two null Values count as equal and a null member never throws.
        /// </summary>
        public readonly bool Equals(Ordered<TValue, TOrder> other)
        {
            return EqualityComparer<TValue>.Default.Equals(Value, other.Value) &&
                EqualityComparer<TOrder>.Default.Equals(Order, other.Order);
        }

        /// <summary>
        /// Returns false for null or any other type, including an Ordered with different type
        /// arguments. A boxed match is unboxed and checked through the typed overload.
        /// </summary>
        public override readonly bool Equals(object obj)
        {
            return (obj is Ordered<TValue, TOrder> other) && Equals(other);
        }

        /// <summary>
        /// Multiplication binds tighter than ^, so this is (hash(Value) * 397) ^ hash(Order). The
        /// product wraps silently in the default unchecked context, and a null member contributes
        /// 0. Equal pairs therefore hash alike, as Equals requires.
        /// </summary>
        public override readonly int GetHashCode()
        {
            return EqualityComparer<TValue>.Default.GetHashCode(Value) * 397 ^ EqualityComparer<TOrder>.Default.GetHashCode(Order);
        }

        /// <summary>
        /// Orders by Order alone through Comparer&lt;TOrder&gt;.Default, where a null key sorts
        /// before any non-null one. Because Value plays no part, an unstable sort such as List.Sort
        /// can reorder entries that share a key. A TOrder with neither IComparable&lt;T&gt; nor
        /// IComparable makes the comparison throw ArgumentException.
        /// </summary>
        public readonly int CompareTo(Ordered<TValue, TOrder> other)
        {
            return Comparer<TOrder>.Default.Compare(Order, other.Order);
        }

        /// <summary>
        /// Produces text such as "Value: apple, Order: 3"; a null member prints as empty text.
        /// </summary>
        public override readonly string ToString()
        {
            return $"{nameof(Value)}: {Value}, {nameof(Order)}: {Order}";
        }

    }
}
