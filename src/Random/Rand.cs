using System;
using System.Collections.Generic;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Timing;

// The majority of functions here are basically allocation-free

namespace Ixmeno.Random
{
    // Note that difference in comments between signed sizes ("Uniformly distributed int8 value between -128 and +127 inclusive")
    // and unsigned ("Uniformly distributed UInt8 value between 0 and 255 inclusive") are a result of the nature of the data types.
    // Not a typo!
    public abstract class Rand
    {
        /// <summary>
        /// Uniformly distributed UInt64 value between 0 and 18,446,744,073,709,551,615 inclusive.
        /// </summary>
        public abstract UInt64 UInt64();

        /// <summary>
        /// Uniformly distributed int8 value between -128 and +127 inclusive.
        /// </summary>
        public virtual SByte Int8() => (SByte)(UInt64() & 0xFF);

        /// <summary>
        /// Uniformly distributed int8 value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual SByte Int8(SByte low, SByte high)
        {
            // Callers that pass the bounds reversed get an exception here rather than a silent
            // swap, unlike the floating-point overloads, which reorder them.
            if (high < low)
                throw new ArgumentOutOfRangeException(nameof(high), "The high parameter must be greater than or equal to the low parameter.");
            // Special case: this can be optimized
            if (low == SByte.MinValue && high == SByte.MaxValue)
                return Int8();
            // Only 1 value in this range (true range is 1 to 255 exclusive)
            if (low == high)
                return low;

            unchecked
            {
                // Random number between 0 and 255 such that this number, when
                // divided by result (wbhere result is 1 to 127) will fit in the
                // 1 byte space equally.
                // Additionally, only return numbers "under" the highest multiple
                // of step-size, to prevent "biasing" when taking the remainder by
                // the new step size.
                var stepSize = (UInt32)high - (UInt32)low + 1u;
                // The divisor is how many raw values map onto each result. For example, low 10 and
                // high 14 give a stepSize of 5, a divisor of 51 and a limit of 255, so each of the
                // five results covers 51 raw bytes.
                var divisor = 255u / stepSize;
                // Raw values at or above this multiple would give a partial last bucket, so they
                // are drawn again. The loop rejects at most about half the draws, so it ends
                // quickly on average.
                var limit = divisor * stepSize;
                Byte u;
                do
                {
                    u = UInt8();
                }
                while (u >= limit);

                // Dividing, instead of taking a remainder, makes each result a contiguous band of
                // raw values. The unchecked sum then wraps back into the signed range.
                return (SByte)(u / divisor + low);
            }
        }

        /// <summary>
        /// Uniformly distributed int8 value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public SByte Int8(Range<SByte> range) => Int8(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed UInt8 value between 0 and 255 inclusive.
        /// </summary>
        public virtual Byte UInt8() => (Byte)(UInt64() & 0xFF);

        /// <summary>
        /// Uniformly distributed UInt8 value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual Byte UInt8(Byte low, Byte high)
        {
            // The unsigned overloads follow the same reject-and-divide scheme as Int8, just over
            // different widths.
            if (high < low)
                throw new ArgumentOutOfRangeException(nameof(high), "The high parameter must be greater than or equal to the low parameter.");
            // Special case: this can be optimized
            if (low == Byte.MinValue && high == Byte.MaxValue)
                return UInt8();
            // Only 1 value in this range (true range is 1 to 255 exclusive)
            if (low == high)
                return low;

            unchecked
            {
                var stepSize = (UInt32)high - (UInt32)low + 1u;
                // Random number between 0 and 255 such that this number, when
                // divided by result (wbhere result is 1 to 127) will fit in the
                // 1 byte space equally.
                // Additionally, only return numbers "under" the highest multiple
                // of step-size, to prevent "biasing" when taking the remainder by
                // the new step size.
                var divisor = 255u / stepSize;
                // With a full-width range already handled above, stepSize is at most 255 here, so
                // the divisor is always at least 1.
                var limit = divisor * stepSize;
                byte u;
                do
                {
                    u = UInt8();
                }
                while (u >= limit);
                
                return (Byte)(u / divisor + low);
            }
        }

        /// <summary>
        /// Uniformly distributed UInt8 value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Byte UInt8(Range<Byte> range) => UInt8(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed int16 value between -32,768 and +32,767 inclusive.
        /// </summary>
        public virtual Int16 Int16() => (short)(UInt64() & 0xFFFF);

        /// <summary>
        /// Uniformly distributed int16 value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual Int16 Int16(Int16 low, Int16 high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException(nameof(high), "The high parameter must be greater than or equal to the low parameter.");
            // Special case: this can be optimized
            if (low == short.MinValue && high == short.MaxValue)
                return Int16();
            // Only 1 value in this range (true range is 1 to 65535 exclusive)
            if (low == high)
                return low;

            unchecked
            {
                // Random number between 0 and 65535 such that this number, when
                // divided by result (wbhere result is 1 to 32767) will fit in the
                // 2 byte space equally.
                // Additionally, only return numbers "under" the highest multiple
                // of step-size, to prevent "biasing" when taking the remainder by
                // the new step size.
                var stepSize = (UInt32)high - (UInt32)low + 1u;
                // For example, low -3 and high 3 give a stepSize of 7, a divisor of 9362 and a
                // limit of 65534, so only the raw value 65535 is redrawn.
                var divisor = 65535u / stepSize;
                var limit = divisor * stepSize;
                UInt16 u;
                do
                {
                    u = UInt16();
                }
                while (u >= limit);

                return (Int16)(u / divisor + low);
            }
        }

        /// <summary>
        /// Uniformly distributed int16 value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Int16 Int16(Range<Int16> range) => Int16(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed UInt16 value between 0 and 65,535 inclusive.
        /// </summary>
        public virtual UInt16 UInt16() => (UInt16)(UInt64() & 0xFFFF);

        /// <summary>
        /// Uniformly distributed UInt16 value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual UInt16 UInt16(UInt16 low, UInt16 high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException(nameof(high), "The high parameter must be greater than or equal to the low parameter.");
            // Special case: this can be optimized
            if (low == ushort.MinValue && high == ushort.MaxValue)
                return UInt16();
            // Only 1 value in this range (true range is 1 to 65535 exclusive)
            if (low == high)
                return low;

            unchecked
            {
                var stepSize = (UInt32)high - (UInt32)low + 1u;
                // Random number between 0 and 65535 such that this number, when
                // divided by result (wbhere result is 1 to 65535) will fit in the
                // 2 byte space equally.
                // Additionally, only return numbers "under" the highest multiple
                // of step-size, to prevent "biasing" when taking the remainder by
                // the new step size.
                var divisor = 65535u / stepSize;
                var limit = divisor * stepSize;
                ushort u;
                do
                {
                    u = UInt16();
                }
                while (u >= limit);

                return (UInt16)(u / divisor + low);
            }
        }

        /// <summary>
        /// Uniformly distributed UInt16 value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public UInt16 UInt16(Range<UInt16> range) => UInt16(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed int32 value between -2,147,483,648 and +2,147,483,647 inclusive.
        /// </summary>
        public virtual Int32 Int32() => (Int32)(UInt64() & 0xFFFFFFFF);

        /// <summary>
        /// Uniformly distributed int32 value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual Int32 Int32(Int32 low, Int32 high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException(nameof(high), "The high parameter must be greater than or equal to the low parameter.");
            // Special case: this can be optimized
            if (low == int.MinValue && high == int.MaxValue)
                return Int32();
            // Only 1 value in this range (true range is 1 to 4294967295 exclusive)
            if (low == high)
                return low;

            unchecked
            {
                // Random number between 0 and 4294967295 such that this number, when
                // divided by result (wbhere result is 1 to 2147483647) will fit in the
                // 4 byte space equally.
                // Additionally, only return numbers "under" the highest multiple
                // of step-size, to prevent "biasing" when taking the remainder by
                // the new step size.
                var stepSize = (UInt32)high - (UInt32)low + 1u;
                // Widening both bounds to UInt32 before subtracting gives the true span even when
                // low is negative, because the wrap-around cancels out.
                var divisor = uint.MaxValue / stepSize;
                var limit = divisor * stepSize;
                UInt32 u;
                do
                {
                    u = UInt32();
                }
                while (u >= limit);

                // The addition wraps inside unchecked, so a negative low still lands correctly.
                return (Int32)(u / divisor + low);
            }
        }

        /// <summary>
        /// Uniformly distributed int32 value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Int32 Int32(Range<Int32> range) => Int32(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed UInt32 value between 0 and 4,294,967,295 inclusive.
        /// </summary>
        public virtual UInt32 UInt32() => (UInt32)(UInt64() & 0xFFFFFFFF);

        /// <summary>
        /// Uniformly distributed UInt32 value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual UInt32 UInt32(UInt32 low, UInt32 high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException(nameof(high), "The high parameter must be greater than or equal to the low parameter.");
            // Special case: this can be optimized
            if (low == uint.MinValue && high == uint.MaxValue)
                return UInt32();
            // Only 1 value in this range (true range is 1 to 4294967295 exclusive)
            if (low == high)
                return low;

            unchecked
            {
                var stepSize = (UInt32)high - (UInt32)low + 1u;
                // Random number between 0 and 4294967295 such that this number, when
                // divided by result (wbhere result is 1 to 4294967295) will fit in the
                // 4 byte space equally.
                // Additionally, only return numbers "under" the highest multiple
                // of step-size, to prevent "biasing" when taking the remainder by
                // the new step size.
                var divisor = uint.MaxValue / stepSize;
                // For example, low 0 and high 2 give a stepSize of 3 and a divisor of 1431655765.
                // The limit is then uint.MaxValue, so only that single raw value is redrawn.
                var limit = divisor * stepSize;
                UInt32 u;
                do
                {
                    u = UInt32();
                }
                while (u >= limit);

                return (UInt32)(u / divisor + low);
            }
        }

        /// <summary>
        /// Uniformly distributed UInt32 value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public UInt32 UInt32(Range<UInt32> range) => UInt32(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed int64 value between -9,223,372,036,854,775,808 and +9,223,372,036,854,775,807 inclusive.
        /// </summary>
        public virtual Int64 Int64() => (long)UInt64();

        /// <summary>
        /// Uniformly distributed int64 value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual Int64 Int64(long low, long high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException(nameof(high), "The high parameter must be greater than or equal to the low parameter.");
            // Special case: this can be optimized
            if (low == long.MinValue && high == long.MaxValue)
                return Int64();
            // Only 1 value in this range (true range is 1 to 4294967295 exclusive)
            if (low == high)
                return low;

            unchecked
            {
                // Random number between 0 and 18,446,744,073,709,551,615 such that this number, when
                // divided by result (wbhere result is 1 to 9,223,372,036,854,775,807) will fit in the
                // 8 byte space equally.
                // Additionally, only return numbers "under" the highest multiple
                // of step-size, to prevent "biasing" when taking the remainder by
                // the new step size.
                var stepSize = (UInt64)(high - low + 1);
                var divisor = ulong.MaxValue / stepSize;
                var limit = divisor * stepSize;
                UInt64 u;
                do
                {
                    u = UInt64();
                }
                while (u >= limit);

                // The quotient is below stepSize, so casting it to Int64 and adding low wraps back
                // to a value between low and high.
                return (Int64)(u / divisor) + low;
            }
        }

        /// <summary>
        /// Uniformly distributed int64 value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Int64 Int64(Range<Int64> range) => Int64(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed UInt64 value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual UInt64 UInt64(UInt64 low, UInt64 high)
        {
            if (high < low)
                throw new ArgumentOutOfRangeException(nameof(high), "The high parameter must be greater than or equal to the low parameter.");
            // Special case: this can be optimized
            if (low == ulong.MinValue && high == ulong.MaxValue)
                return UInt64();
            // Only 1 value in this range (true range is 1 to 18,446,744,073,709,551,615 exclusive)
            if (low == high)
                return low;

            unchecked
            {
                // stepSize cannot overflow to zero here, because the full 0 to MaxValue range has
                // already returned above.
                var stepSize = high - low + 1u;
                // Random number between 0 and 18,446,744,073,709,551,615 such that this number, when
                // divided by result (wbhere result is 1 to 18,446,744,073,709,551,615) will fit in the
                // 8 byte space equally.
                // Additionally, only return numbers "under" the highest multiple
                // of step-size, to prevent "biasing" when taking the remainder by
                // the new step size.
                var divisor = ulong.MaxValue / stepSize;
                var limit = divisor * stepSize;
                UInt64 u;
                do
                {
                    u = UInt64();
                }
                while (u >= limit);

                return u / divisor + low;
            }
        }

        /// <summary>
        /// Uniformly distributed UInt64 value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public UInt64 UInt64(Range<UInt64> range) => UInt64(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed float (decimal) value between 0.0 and 1.0 inclusive.
        /// </summary>
        public virtual Single Single()
        {
            // The unsigned bit pattern is divided by ulong.MaxValue, so both 0.0 and 1.0 can be
            // produced, which makes the range inclusive at both ends.
            var r = (UInt64)Int64();
            return (float)r / ulong.MaxValue;
        }

        /// <summary>
        /// Uniformly distributed float (decimal) value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual Single Single(Single low, Single high)
        {
            // Bounds given in either order are accepted and swapped, so the result always lies
            // between the two.
            var min = Math.Min(low, high);
            high = Mathx.Max(low, high);
            low = min;
            return Single() * (high - low) + low;
        }

        /// <summary>
        /// Uniformly distributed float (decimal) value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Single Single(Range<Single> range) => Single(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed double (decimal) value between 0.0 and 1.0 inclusive.
        /// </summary>
        public virtual Double Double()
        {
            // This has the same inclusive 0.0 to 1.0 scaling as Single, but in double precision.
            var r = (UInt64)Int64();
            return (double)r / ulong.MaxValue;
        }

        /// <summary>
        /// Uniformly distributed double (decimal) value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public virtual Double Double(Double low, Double high)
        {
            var min = Math.Min(low, high);
            high = Mathx.Max(low, high);
            low = min;
            return Double() * (high - low) + low;
        }

        /// <summary>
        /// Uniformly distributed double (decimal) value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Double Double(Range<Double> range) => Double(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed Boolean value. Returns <c>true</c> or <c>false</c>.
        /// </summary>
        public virtual Boolean Boolean() => Int64() < 0;

        /// <summary>
        /// Returns a <see cref="Direction"/> in any possible direction.
        /// </summary>
        public Direction Direction() => (Direction)Single(Geometry.Direction.LowerBound, Geometry.Direction.UpperBound - float.Epsilon);

        /// <summary>
        /// Uniformly distributed <see cref="Direction"/> value within the given arc.
        /// </summary>
        public Direction Direction(Arc arc) => arc.NearEdge + Single(0, (float)arc.Width);

        /// <summary>
        /// Uniformly distributed <see cref="Angle"/> value between 0 and 360.
        /// </summary>
        public Angle Angle() => (Angle)(Single() * Mathx.Tau);

        /// <summary>
        /// Uniformly distributed <see cref="Angle"/> value between <paramref name="low"/> and <paramref name="high"/>.
        /// </summary>
        public Angle Angle(Angle low, Angle high) => (Angle)Single((float)low, (float)high);

        /// <summary>
        /// Uniformly distributed <see cref="Angle"/> value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Angle Angle(Range<Angle> range) => Angle(range.Min, range.Max);

        /// <summary>
        /// Returns a normal <see cref="Vector2"/> within any possible direction.
        /// </summary>
        public Vector2 Normal() => Geometry.Vector2.FromAngle((float)Direction());

        /// <summary>
        /// Returns a normal <see cref="Vector2"/> within the given arc.
        /// </summary>
        public Vector2 Normal(Arc arc) => Geometry.Vector2.FromAngle((float)Direction(arc));

        /// <summary>
        /// Uniformly distributed <see cref="Vector2"/> value within the given <paramref name="rect"/>.
        /// </summary>
        public Vector2 PointInside(Rect rect) => new Vector2(Single(rect.Left, rect.Right), Single(rect.Top, rect.Bottom));

        /// <summary>
        /// Uniformly distributed <see cref="Vector2"/> value within the given <paramref name="rotRect"/>.
        /// </summary>
        public Vector2 PointInside(RotRect rotRect) => PointInside(rotRect.Rect).RotateAround(rotRect.Corner1, (float)rotRect.Rotation);

        /// <summary>
        /// Uniformly distributed sequence of bytes. Fully fills the provided <paramref name="buf"/>
        /// </summary>
        public void FillBytes(Byte[] buf)
        {
            if (buf == null)
                throw new ArgumentNullException(nameof(buf));
            FillBytes(buf, 0, buf.Length);
        }

        /// <summary>
        /// Uniformly distributed sequence of bytes. Fully fills the area between <paramref name="index"/> and <paramref name="index"/> + <paramref name="count"/> exclusive
        /// of the provided <paramref name="buf"/>.
        /// </summary>
        public virtual void FillBytes(Byte[] buf, Int32 index, Int32 count)
        {
            if (buf == null)
                throw new ArgumentNullException(nameof(buf));

            // This performs no range check of its own. An index and count that fall outside the
            // array fail on the array access itself.
            for (var i = 0; i < count; i++)
                buf[index + i] = UInt8();
        }

        /// <summary>
        /// Uniformly shuffles all elements in the given array in-place.
        /// </summary>
        public void RandomizeOrder<T>(T[] array) => RandomizeOrder(array, 0, array.Length);

        /// <summary>
        /// Uniformly shuffles all elements in the given array in-place between <paramref name="index"/> and <paramref name="index"/> + <paramref name="count"/> exclusive.
        /// </summary>
        public void RandomizeOrder<T>(T[] array, Int32 index, Int32 count)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));

            // This is a forward Fisher–Yates shuffle: each position swaps with a uniformly chosen
            // position at or after it. The range starting at i is what keeps every ordering
            // equally likely.
            for (var i = index; i < index + count; i++)
            {
                // On the last position this is an equal-bounds call, which returns i without
                // drawing a number.
                var j = Int32(i, index + count - 1);
                Util.Swap(ref array[i], ref array[j]);
            }
        }

        /// <summary>
        /// Uniformly shuffles all elements in the given array in-place.
        /// </summary>
        public void RandomizeOrder<T>(IList<T> list) => RandomizeOrder(list, 0, list.Count);

        /// <summary>
        /// Uniformly shuffles all elements in the given array in-place between <paramref name="index"/> and <paramref name="index"/> + <paramref name="count"/> exclusive.
        /// </summary>
        public void RandomizeOrder<T>(IList<T> list, Int32 index, Int32 count)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            for (var i = index; i < index + count; i++)
            {
                var j = Int32(i, index + count - 1);
                var x = list[i];
                list[i] = list[j];
                list[j] = x;
            }
        }

        /// <summary>
        /// Uniformly distributed element of the given array.
        /// </summary>
        public T SelectElement<T>(T[] array) => SelectElement(array, 0, array.Length);

        /// <summary>
        /// Uniformly distributed element of the given array between <paramref name="index"/> and <paramref name="index"/> + <paramref name="count"/> exclusive.
        /// </summary>
        public T SelectElement<T>(T[] array, Int32 index, Int32 count)
        {
            // A count of 1 skips the random draw entirely. A count of 0 or less makes high lower
            // than low, so Int32 throws.
            if (count == 1)
                return array[index];
            return array[Int32(index, index + count - 1)];
        }

        /// <summary>
        /// Uniformly distributed element of the given list.
        /// </summary>
        public T SelectElement<T>(IReadOnlyList<T> list) => SelectElement(list, 0, list.Count);

        /// <summary>
        /// Uniformly distributed element of the given list between <paramref name="index"/> and <paramref name="index"/> + <paramref name="count"/> exclusive.
        /// </summary>
        public T SelectElement<T>(IReadOnlyList<T> list, Int32 index, Int32 count)
        {
            if (count == 1)
                return list[index];
            return list[Int32(index, index + count - 1)];
        }

        /// <summary>
        /// Uniformly distributed element of the given list. The element is then removed from the list.
        /// </summary>
        public T RemoveElement<T>(IList<T> list) => RemoveElement(list, 0, list.Count);

        /// <summary>
        /// Uniformly distributed element of the given list between <paramref name="index"/> and <paramref name="index"/> + <paramref name="count"/> exclusive.
        /// The element is then removed from the list.
        /// </summary>
        public T RemoveElement<T>(IList<T> list, Int32 index, Int32 count)
        {
            // Removing from the middle of a list shifts the later elements down. The index and
            // count refer to positions before the removal.
            if (count == 1)
            {
                T t = list[index];
                list.RemoveAt(index);
                return t;
            }

            var p = Int32(index, index + count - 1);
            var v = list[p];
            list.RemoveAt(p);
            return v;
        }

        /// <summary>
        /// Uniformly distributed <see cref="Vector2"/> value that fits in the space between <c>0,0</c> up to <c>1,1</c> inclusive.
        /// </summary>
        public Vector2 Vector2() => new Vector2(Single(), Single());

        /// <summary>
        /// Uniformly distributed <see cref="Vector2"/> value that fits between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public Vector2 Vector2(Vector2 low, Vector2 high) => new Vector2(Single(low.X, high.X), Single(low.Y, high.Y));

        /// <summary>
        /// Uniformly distributed <see cref="Vector2"/> value that fits in the space between <paramref name="range"/>.<see cref="Range{T}.Min"/> and
        /// <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Vector2 Vector2(Range<Vector2> range) => Vector2(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed <see cref="IntVector2"/> value that fits in the space between <c>0,0</c> up to and including <see cref="IntVector2.MaxValue"/>.
        /// </summary>
        public IntVector2 IntVector2() => new IntVector2(Int32(), Int32());

        /// <summary>
        /// Uniformly distributed <see cref="IntVector2"/> value that fits between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public IntVector2 IntVector2(IntVector2 low, IntVector2 high) => new IntVector2(Int32(low.X, high.X), Int32(low.Y, high.Y));

        /// <summary>
        /// Uniformly distributed <see cref="IntVector2"/> value that fits in the space between <paramref name="range"/>.<see cref="Range{T}.Min"/> and
        /// <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public IntVector2 IntVector2(Range<IntVector2> range) => IntVector2(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed <see cref="Vector3"/> value that fits in the space between <c>0,0</c> up to <c>1,1</c> inclusive.
        /// </summary>
        public Vector3 Vector3() => new Vector3(Single(), Single(), Single());

        /// <summary>
        /// Uniformly distributed <see cref="Vector3"/> value that fits between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public Vector3 Vector3(Vector3 low, Vector3 high) => new Vector3(Single(low.X, high.X), Single(low.Y, high.Y), Single(low.Z, high.Z));

        /// <summary>
        /// Uniformly distributed <see cref="Vector3"/> value that fits in the space between <paramref name="range"/>.<see cref="Range{T}.Min"/> and
        /// <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Vector3 Vector3(Range<Vector3> range) => Vector3(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed <see cref="IntVector3"/> value that fits in the space between <c>0,0</c> up to and including <see cref="IntVector3.MaxValue"/>.
        /// </summary>
        public IntVector3 IntVector3() => new IntVector3(Int32(), Int32(), Int32());

        /// <summary>
        /// Uniformly distributed <see cref="IntVector3"/> value that fits between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public IntVector3 IntVector3(IntVector3 low, IntVector3 high) => new IntVector3(Int32(low.X, high.X), Int32(low.Y, high.Y), Int32(low.Z, high.Z));

        /// <summary>
        /// Uniformly distributed <see cref="IntVector3"/> value that fits in the space between <paramref name="range"/>.<see cref="Range{T}.Min"/> and
        /// <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public IntVector3 IntVector3(Range<IntVector3> range) => IntVector3(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed <see cref="Vector4"/> value that fits in the space between <c>0,0,0,0</c> up to <c>1,1,1,1</c> inclusive.
        /// </summary>
        public Vector4 Vector4() => new Vector4(Single(), Single(), Single(), Single());

        /// <summary>
        /// Uniformly distributed <see cref="Vector4"/> value that fits between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public Vector4 Vector4(Vector4 low, Vector4 high) => new Vector4(Single(low.X, high.X), Single(low.Y, high.Y), Single(low.Z, high.Z), Single(low.W, high.W));

        /// <summary>
        /// Uniformly distributed <see cref="Vector4"/> value that fits in the space between <paramref name="range"/>.<see cref="Range{T}.Min"/> and
        /// <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Vector4 Vector4(Range<Vector4> range) => Vector4(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed <see cref="IntVector4"/> value that fits in the space between <c>0,0,0,0</c> up to and including <see cref="IntVector4.MaxValue"/>.
        /// </summary>
        public IntVector4 IntVector4() => new IntVector4(Int32(), Int32(), Int32(), Int32());

        /// <summary>
        /// Uniformly distributed <see cref="IntVector4"/> value that fits between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public IntVector4 IntVector4(IntVector4 low, IntVector4 high) => new IntVector4(Int32(low.X, high.X), Int32(low.Y, high.Y), Int32(low.Z, high.Z), Int32(low.W, high.W));

        /// <summary>
        /// Uniformly distributed <see cref="IntVector4"/> value that fits in the space between <paramref name="range"/>.<see cref="Range{T}.Min"/> and
        /// <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public IntVector4 IntVector4(Range<IntVector4> range) => IntVector4(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed random <see cref="Graphics.Color"/> with a random alpha value.
        /// </summary>
        public Color Color() => new Color(Single(), Single(), Single(), Single());

        /// <summary>
        /// Uniformly distributed random <see cref="Graphics.Color"/> with the given <paramref name="alpha"/> value.
        /// </summary>
        public Color Color(float alpha) => new Color(Single(), Single(), Single(), alpha);

        /// <summary>
        /// Uniformly distributed random <see cref="Graphics.Color"/> with colors between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public Color Color(Color low, Color high) => new Color(Single(low.R, high.R), Single(low.G, high.G), Single(low.B, high.B), Single(low.A, high.A));

        /// <summary>
        /// Uniformly distributed random <see cref="Graphics.Color"/> with colors in the space between <paramref name="range"/>.<see cref="Range{T}.Min"/>
        /// and <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Color Color(Range<Color> range) => Color(range.Min, range.Max);

        /// <summary>
        /// Uniformly distributed <see cref="Timing.Time"/> value between 0 and<see cref="Timing.Time.MaxValue"/>.
        /// </summary>
        public Time Time() => (Time)Double();

        /// <summary>
        /// Uniformly distributed <see cref="Timing.Time"/> value between <paramref name="low"/> and <paramref name="high"/> inclusive.
        /// </summary>
        public Time Time(Time low, Time high) => (Time)Double((double)low, (double)high);

        /// <summary>
        /// Uniformly distributed <see cref="Timing.Time"/> value between <paramref name="range"/>.<see cref="Range{T}.Min"/> and
        /// <paramref name="range"/>.<see cref="Range{T}.Max"/> inclusive.
        /// </summary>
        public Time Time(Range<Time> range) => Time(range.Min, range.Max);
    }
}
