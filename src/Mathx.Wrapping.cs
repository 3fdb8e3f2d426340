/*
 * Numeric helpers for the partial Mathx class: integer base-2 logarithms, damping factors over a
 * time step, stepping a value toward a target, periodic shapes (triangle, cosine and on/off),
 * wrapping values into ranges, and a bit-level arccosine. Most operations have one overload per
 * numeric type. The short, ushort, byte and sbyte versions widen to int or uint, reuse that body
 * and cast the result back. Each Range<T> overload passes range.Min and range.Max to the matching
 * two-bound version. No fields are read or written here, so the methods can be called in any
 * order.
 */
using System;
using System.Runtime.CompilerServices;
using Ixmeno.Timing;

namespace Ixmeno
{
	public static partial class Mathx
	{
		/// <summary>
		/// Returns floor(log2(value)) by a fixed binary search. Each test checks whether the
		/// remaining value has bits at or above a boundary, adds that shift to num and shifts those
		/// bits away. For 1000, the 256 test adds 8 and leaves 3, and the last test adds 1, giving
		/// 9. Zero and negative input return -1.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		public static int Log2(int value)
		{
			if (value <= 0) return -1;
			int num = 0;
			if (value >= 65536)
			{
				num += 16;
				value >>= 16;
			}
			if (value >= 256)
			{
				num += 8;
				value >>= 8;
			}
			if (value >= 16)
			{
				num += 4;
				value >>= 4;
			}
			if (value >= 4)
			{
				num += 2;
				value >>= 2;
			}
			// By this point value is 1, 2 or 3, so one compare settles the last bit.
			if (value >= 2)
			{
				num++;
			}
			return num;
		}
		
		/// <summary>
		/// Uses the same shift search for unsigned input. Here value &lt;= 0 can only mean zero,
		/// which returns uint.MaxValue. The largest real result is 31.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		public static uint Log2(uint value)
		{
			if (value <= 0) return uint.MaxValue;
			uint num = 0;
			if (value >= 65536)
			{
				num += 16;
				value >>= 16;
			}
			if (value >= 256)
			{
				num += 8;
				value >>= 8;
			}
			if (value >= 16)
			{
				num += 4;
				value >>= 4;
			}
			if (value >= 4)
			{
				num += 2;
				value >>= 2;
			}
			if (value >= 2)
			{
				num++;
			}
			return num;
		}
		
		/// <summary>
		/// Forwards to Math.ILogB, which returns the unbiased binary exponent: 3 for 10.0 and -1
		/// for 0.75. Unlike Log2, it also handles fractions.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ILogB(double value)
		{
			return Math.ILogB(value);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ILogB(float value)
		{
			return MathF.ILogB(value);
		}


		/// <summary>
		/// Gives the share of a gap consumed over dt. (1 - oneSecondFactor) is the share left over,
		/// Pow combines it with dt, and one minus that is what is used up. When the exponent works
		/// out to 1, the result is oneSecondFactor itself. With a factor of 0.5 and an exponent of
		/// 2, it is 1 - 0.25 = 0.75, the same as applying 0.5 twice, so splitting a span into
		/// smaller steps keeps the total effect.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double SmoothDamp(Time dt, double oneSecondFactor)
		{
			return 1.0 - Pow(1.0 - oneSecondFactor, dt);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float SmoothDamp(Time dt, float oneSecondFactor)
		{
			return 1.0f - Pow(1.0f - oneSecondFactor, dt);
		}



		/// <summary>
		/// Steps current toward target by at most delta and never past it. The sign of the gap
		/// picks the direction, and Min caps the step at the gap's size. From 2 toward 10 with
		/// delta 3 the result is 5; from 9 toward 10 it stops at 10. The direction follows target,
		/// so delta acts only as a step size, unlike ReconcileToward.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double MoveToward(double current, double target, double delta)
		{
			var difference = target - current;
			var sign = Sign(difference);
			var adjustment = Abs(difference);
			return current + sign * Min(delta, adjustment);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float MoveToward(float current, float target, float delta)
		{
			var difference = target - current;
			var sign = Sign(difference);
			var adjustment = Abs(difference);
			return current + sign * Min(delta, adjustment);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long MoveToward(long current, long target, long delta)
		{
			var difference = target - current;
			var sign = Sign(difference);
			var adjustment = Abs(difference);
			return current + sign * Min(delta, adjustment);
		}
		/// <summary>
		/// The unsigned gap is reinterpreted as long, so a target below current gives a negative
		/// difference. A sign of -1 cast to ulong and multiplied wraps modulo 2^64 in unchecked
		/// arithmetic, so adding the product subtracts the step.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong MoveToward(ulong current, ulong target, long delta)
		{
			long difference = (long)(target - current);
			var sign = Sign(difference);
			var adjustment = Abs(difference);
			return current + (ulong)sign * (ulong)Min(delta, adjustment);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int MoveToward(int current, int target, int delta)
		{
			var difference = target - current;
			var sign = Sign(difference);
			var adjustment = Abs(difference);
			return current + sign * Min(delta, adjustment);
		}
		/// <summary>
		/// Uses the same wraparound scheme at 32 bits. target - current is read as int for the
		/// direction, and the signed step cast to uint and added moves current down when needed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint MoveToward(uint current, uint target, int delta)
		{
			var difference = (int)(target - current);
			var sign = Sign(difference);
			var adjustment = Abs(difference);
			return current + (uint)(sign * Min(delta, adjustment));
		}
		/// <summary>
		/// When delta is not negative, the result lies between current and target, so casting back
		/// to the narrow type keeps it intact.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short MoveToward(short current, short target, short delta)
		{
			return (short)MoveToward((int)current, (int)target, (int)delta);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort MoveToward(ushort current, ushort target, short delta)
		{
			return (ushort)MoveToward((uint)current, (uint)target, (int)delta);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte MoveToward(byte current, byte target, sbyte delta)
		{
			return (byte)MoveToward((uint)current, (uint)target, (int)delta);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte MoveToward(sbyte current, sbyte target, sbyte delta)
		{
			return (sbyte)MoveToward((int)current, (int)target, (int)delta);
		}
		
		/// <summary>
		/// Moves current by delta only in delta's own direction and stops at target. If target lies
		/// on the other side, the outer Max or Min returns current unchanged. With current 5 and
		/// delta 2: target 8 gives 7, target 6 gives 6, and target 3 gives 5. A delta of zero takes
		/// the else branch, where Min(Max(current, target), current) is current.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double ReconcileToward(double current, double target, double delta)
		{
			if (delta > 0)
				return Max(Min(current + delta, target), current);
			else
				return Min(Max(current + delta, target), current);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float ReconcileToward(float current, float target, float delta)
		{
			if (delta > 0)
				return Max(Min(current + delta, target), current);
			else
				return Min(Max(current + delta, target), current);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long ReconcileToward(long current, long target, long delta)
		{
			if (delta > 0)
				return Max(Min(current + delta, target), current);
			else
				return Min(Max(current + delta, target), current);
		}
		/// <summary>
		/// A negative delta cast to ulong wraps, so current + (ulong)delta acts as a subtraction in
		/// unchecked arithmetic before the clamps are applied.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong ReconcileToward(ulong current, ulong target, long delta)
		{
			if (delta > 0)
				return Max(Min(current + (ulong)delta, target), current);
			else
				return Min(Max(current + (ulong)delta, target), current);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ReconcileToward(int current, int target, int delta)
		{
			if (delta > 0)
				return Max(Min(current + delta, target), current);
			else
				return Min(Max(current + delta, target), current);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint ReconcileToward(uint current, uint target, int delta)
		{
			if (delta > 0)
				return Max(Min(current + (uint)delta, target), current);
			else
				return Min(Max(current + (uint)delta, target), current);
		}
		/// <summary>
		/// The narrow overloads widen, reuse the int or uint body and cast the clamped result back.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short ReconcileToward(short current, short target, short delta)
		{
			return (short)ReconcileToward((int)current, (int)target, (int)delta);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort ReconcileToward(ushort current, ushort target, short delta)
		{
			return (ushort)ReconcileToward((uint)current, (uint)target, (int)delta);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte ReconcileToward(byte current, byte target, sbyte delta)
		{
			return (byte)ReconcileToward((uint)current, (uint)target, (int)delta);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte ReconcileToward(sbyte current, sbyte target, sbyte delta)
		{
			return (sbyte)ReconcileToward((int)current, (int)target, (int)delta);
		}

		
		/// <summary>
		/// Folds t into a triangle wave that rises from start to end and falls back, with period dd
		/// = 2 * (end - start). Because % keeps the sign of the dividend, a negative offset is
		/// moved up by one period into [0, dd). The first half maps directly and the second half is
		/// mirrored. With start 0 and end 10, t = 13 gives mod 13 and returns 20 - 13 = 7, and t =
		/// -3 gives mod 17 and returns 3.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double PingPong(double t, double start, double end)
		{
			var diff = end - start;
			var dd = diff * 2;
			var mod = (t - start) % dd;
			if (mod < 0) mod += dd;

			if (mod < diff) return mod + start;
			else return dd - mod + start;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double PingPong(double t, Range<double> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float PingPong(float t, float start, float end)
		{
			var diff = end - start;
			var dd = diff * 2;
			var mod = (t - start) % dd;
			if (mod < 0) mod += dd;

			if (mod < diff) return mod + start;
			else return dd - mod + start;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float PingPong(float t, Range<float> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long PingPong(long t, long start, long end)
		{
			var diff = end - start;
			var dd = diff * 2;
			var mod = (t - start) % dd;
			if (mod < 0) mod += dd;

			if (mod < diff) return mod + start;
			else return dd - mod + start;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long PingPong(long t, Range<long> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		/// <summary>
		/// The unsigned offsets are read as signed, so the negative-offset correction also works
		/// when t is below start. In that case t - start wraps to a huge ulong, the cast makes it
		/// negative, and adding dd brings it into range.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong PingPong(ulong t, ulong start, ulong end)
		{
			long diff = (long)(end - start);
			var dd = diff * 2;
			long mod = (long)(t - start) % dd;
			if (mod < 0) mod += dd;

			if (mod < diff) return (ulong)mod + start;
			else return (ulong)(dd - mod) + start;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong PingPong(ulong t, Range<ulong> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		/// <summary>
		/// For integer types start must differ from end; otherwise dd is zero and the % throws
		/// DivideByZeroException.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int PingPong(int t, int start, int end)
		{
			var diff = end - start;
			var dd = diff * 2;
			var mod = (t - start) % dd;
			if (mod < 0) mod += dd;

			if (mod < diff) return mod + start;
			else return dd - mod + start;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int PingPong(int t, Range<int> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		/// <summary>
		/// Uses the same signed reinterpretation as the ulong version, at 32 bits.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint PingPong(uint t, uint start, uint end)
		{
			int diff = (int)(end - start);
			var dd = diff * 2;
			int mod = (int)(t - start) % dd;
			if (mod < 0) mod += dd;

			if (mod < diff) return (uint)mod + start;
			else return (uint)(dd - mod) + start;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint PingPong(uint t, Range<uint> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short PingPong(short t, short start, short end)
		{
			return (short)PingPong((int)t, (int)start, (int)end);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short PingPong(short t, Range<short> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort PingPong(ushort t, ushort start, ushort end)
		{
			return (ushort)PingPong((uint)t, (uint)start, (uint)end);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort PingPong(ushort t, Range<ushort> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte PingPong(byte t, byte start, byte end)
		{
			return (byte)PingPong((uint)t, (uint)start, (uint)end);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte PingPong(byte t, Range<byte> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte PingPong(sbyte t, sbyte start, sbyte end)
		{
			return (sbyte)PingPong((int)t, (int)start, (int)end);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte PingPong(sbyte t, Range<sbyte> range)
		{
			return PingPong(t, range.Min, range.Max);
		}
		

		/// <summary>
		/// Maps t to (1 - cos(2πt / interval)) / 2, a smooth wave between 0 and 1. It is 0 at t = 0
		/// and at each whole interval, and 1 at half an interval. At t = interval / 4 it gives 0.5.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Wave(double t, double interval)
		{
			return (Cos(t / interval * TwoPI) - 1) / -2;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Wave(float t, float interval)
		{
			return (Cos(t / interval * TwoPIf) - 1) / -2;
		}
		/// <summary>
		/// Plain cosine over the same period. It runs from 1 at t = 0 down to -1 at half an
		/// interval and back.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double MirrorWave(double t, double interval)
		{
			return Cos(t / interval * TwoPI);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float MirrorWave(float t, float interval)
		{
			return Cos(t / interval * TwoPIf);
		}
		/// <summary>
		/// Returns 1 while t is in the on part of its current cycle and 0 otherwise. Each cycle is
		/// onDuration followed by offDuration, starting at t = 0. With on 1 and off 2, t = 3.5 is
		/// 0.5 into its second cycle and gives 1, while t = 4 is 1.0 in and gives 0. Output stops
		/// once t reaches maxBlinks whole cycles.
		/// </summary>
		public static double Blink(double t, double onDuration, double offDuration, int maxBlinks = int.MaxValue)
		{
			// before t = 0, this thing is just off.
			if (t < 0) return 0;

			var totalDuration = onDuration + offDuration;

			// after maxBlinks are over, we're also 0
			var totalBlinksCompleted = t / totalDuration;
			if (totalBlinksCompleted >= maxBlinks) return 0;

			// where are we in the current blink?
			var partialBlink = t % totalDuration;
			// if we're still in the on part of the blink, we're on, otherwise off.
			return partialBlink < onDuration ? 1 : 0;
		}
		public static float Blink(float t, float onDuration, float offDuration, int maxBlinks = int.MaxValue)
		{
			// before t = 0, this thing is just off.
			if (t < 0) return 0;

			var totalDuration = onDuration + offDuration;

			// after maxBlinks are over, we're also 0
			var totalBlinksCompleted = t / totalDuration;
			if (totalBlinksCompleted >= maxBlinks) return 0;

			// where are we in the current blink?
			var partialBlink = t % totalDuration;
			// if we're still in the on part of the blink, we're on, otherwise off.
			return partialBlink < onDuration ? 1 : 0;
		}
		/// <summary>
		/// Integer division floors the cycle count, which gives the same cutoff. With a total of 3
		/// and maxBlinks 2, t = 5 is still in cycle 1, while t = 6 returns 0.
		/// </summary>
		public static long Blink(long t, long onDuration, long offDuration, long maxBlinks = long.MaxValue)
		{
			// before t = 0, this thing is just off.
			if (t < 0) return 0;

			var totalDuration = onDuration + offDuration;

			// after maxBlinks are over, we're also 0
			var totalBlinksCompleted = t / totalDuration;
			if (totalBlinksCompleted >= maxBlinks) return 0;

			// where are we in the current blink?
			var partialBlink = t % totalDuration;
			// if we're still in the on part of the blink, we're on, otherwise off.
			return partialBlink < onDuration ? 1 : 0;
		}
		/// <summary>
		/// Unsigned t cannot be negative, so there is no t &lt; 0 test. A zero total duration makes
		/// the integer / throw DivideByZeroException.
		/// </summary>
		public static ulong Blink(ulong t, ulong onDuration, ulong offDuration, ulong maxBlinks = ulong.MaxValue)
		{
			var totalDuration = onDuration + offDuration;

			// after maxBlinks are over, we're also 0
			var totalBlinksCompleted = t / totalDuration;
			if (totalBlinksCompleted >= maxBlinks) return 0;

			// where are we in the current blink?
			var partialBlink = t % totalDuration;
			// if we're still in the on part of the blink, we're on, otherwise off.
			return partialBlink < onDuration ? 1u : 0u;
		}
		public static int Blink(int t, int onDuration, int offDuration, int maxBlinks = int.MaxValue)
		{
			// before t = 0, this thing is just off.
			if (t < 0) return 0;

			var totalDuration = onDuration + offDuration;

			// after maxBlinks are over, we're also 0
			var totalBlinksCompleted = t / totalDuration;
			if (totalBlinksCompleted >= maxBlinks) return 0;

			// where are we in the current blink?
			var partialBlink = t % totalDuration;
			// if we're still in the on part of the blink, we're on, otherwise off.
			return partialBlink < onDuration ? 1 : 0;
		}
		public static uint Blink(uint t, uint onDuration, uint offDuration, uint maxBlinks = uint.MaxValue)
		{
			var totalDuration = onDuration + offDuration;

			// after maxBlinks are over, we're also 0
			var totalBlinksCompleted = t / totalDuration;
			if (totalBlinksCompleted >= maxBlinks) return 0;

			// where are we in the current blink?
			var partialBlink = t % totalDuration;
			// if we're still in the on part of the blink, we're on, otherwise off.
			return partialBlink < onDuration ? 1u : 0u;
		}
		/// <summary>
		/// The narrow overloads widen every argument, including maxBlinks, and cast the 0 or 1
		/// back.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short Blink(short t, short onDuration, short offDuration, short maxBlinks = short.MaxValue)
		{
			return (short)Blink((int)t, (int)onDuration, (int)offDuration, (int)maxBlinks);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort Blink(ushort t, ushort onDuration, ushort offDuration, ushort maxBlinks = ushort.MaxValue)
		{
			return (ushort)Blink((uint)t, (uint)onDuration, (uint)offDuration, (uint)maxBlinks);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte Blink(byte t, byte onDuration, byte offDuration, byte maxBlinks = byte.MaxValue)
		{
			return (byte)Blink((uint)t, (uint)onDuration, (uint)offDuration, (uint)maxBlinks);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte Blink(sbyte t, sbyte onDuration, sbyte offDuration, sbyte maxBlinks = sbyte.MaxValue)
		{
			return (sbyte)Blink((int)t, (int)onDuration, (int)offDuration, (int)maxBlinks);
		}

		/// <summary>
		/// Wraps an angle into [-π, π) by taking the distance past one end modulo 2π and measuring
		/// it from the other end. For 4, (4 + π) % 2π is about 0.858, so the result is about
		/// -2.283, which is 4 - 2π. For -4 it mirrors to about 2.283.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float WrapAngle(float val)
		{
			if (val < -PIf) return PIf - (-PIf - val) % TwoPIf;
			else if (val >= PIf) return -PIf + (val + PIf) % TwoPIf;
			else return val;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double WrapAngle(double val)
		{
			if (val < -PI) return PI - (-PI - val) % TwoPI;
			else if (val >= PI) return -PI + (val + PI) % TwoPI;
			else return val;
		}
		/// <summary>
		/// Floating Wrap uses the half-open range [low, high). With low 0 and high 10, 12 becomes 2
		/// and -3 becomes 10 - 3 = 7.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Wrap(float val, float low, float high)
		{
			if (val < low) return high - (low - val) % (high - low);
			else if (val >= high) return low + (val - low) % (high - low);
			else return val;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Wrap(float val, Range<float> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Wrap(double val, double low, double high)
		{
			if (val < low) return high - (low - val) % (high - low);
			else if (val >= high) return low + (val - low) % (high - low);
			else return val;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Wrap(double val, Range<double> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		/// <summary>
		/// Integer Wrap treats high as inclusive, so the span d is high - low + 1. The offset from
		/// low is reduced modulo d, and a negative remainder counts back from high + 1. With low 5
		/// and high 7, val 9 gives 4 % 3 = 1 and returns 6, and val 4 gives -1 and returns 7.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Wrap(long val, long low, long high)
		{
			var d = high - low + 1;
			val = (val - low) % d;
			if (val < 0) return high + 1 + val;
			else return low + val;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Wrap(long val, Range<long> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		/// <summary>
		/// Reinterprets the values as long and reuses the signed body, then casts the result back
		/// to ulong.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong Wrap(ulong val, ulong low, ulong high)
		{
			return (ulong)Wrap((long)val, (long)low, (long)high);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong Wrap(ulong val, Range<ulong> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Wrap(int val, int low, int high)
		{
			var d = high - low + 1;
			val = (val - low) % d;
			if (val < 0) return high + 1 + val;
			else return low + val;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Wrap(int val, Range<int> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint Wrap(uint val, uint low, uint high)
		{
			return (uint)Wrap((int)val, (int)low, (int)high);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint Wrap(uint val, Range<uint> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short Wrap(short val, short low, short high)
		{
			return (short)Wrap((int)val, (int)low, (int)high);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short Wrap(short val, Range<short> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort Wrap(ushort val, ushort low, ushort high)
		{
			return (ushort)Wrap((int)val, (int)low, (int)high);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort Wrap(ushort val, Range<ushort> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte Wrap(byte val, byte low, byte high)
		{
			return (byte)Wrap((int)val, (int)low, (int)high);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte Wrap(byte val, Range<byte> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte Wrap(sbyte val, sbyte low, sbyte high)
		{
			return (sbyte)Wrap((int)val, (int)low, (int)high);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte Wrap(sbyte val, Range<sbyte> range)
		{
			return Wrap(val, range.Min, range.Max);
		}
		/// <summary>
		/// Wraps into [0, interval) counting from zero. Negative input counts down from interval,
		/// so -3 with interval 5 gives 5 - 3 = 2.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float Wrap(float val, float interval)
		{
			if (val < 0) return interval - (-val % interval);
			else return val % interval;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Wrap(double val, double interval)
		{
			if (val < 0) return interval - (-val % interval);
			else return val % interval;
		}
		/// <summary>
		/// % keeps the dividend's sign, so a negative remainder is moved up by one interval: -7
		/// with 5 gives -2 and then 3.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long Wrap(long val, long interval)
		{
			val %= interval;
			if (val < 0) return interval + val;
			return val;
		}
		/// <summary>
		/// Unsigned input is never negative, so the remainder alone is the answer.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong Wrap(ulong val, ulong interval)
		{
			return val % interval;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Wrap(int val, int interval)
		{
			val %= interval;
			if (val < 0) return interval + val;
			return val;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint Wrap(uint val, uint interval)
		{
			return val % interval;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short Wrap(short val, short interval)
		{
			return (short)Wrap((int)val, (int)interval);
		}
		/// <summary>
		/// ushort and byte are never negative, so they take the remainder directly instead of
		/// widening to the signed path.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort Wrap(ushort val, ushort interval)
		{
			return (ushort)(val % interval);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte Wrap(byte val, byte interval)
		{
			return (byte)(val % interval);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte Wrap(sbyte val, sbyte interval)
		{
			return (sbyte)Wrap((int)val, (int)interval);
		}

		/// <summary>
		/// Computes arccos by splitting the input range at the bit level and using a rational
		/// approximation. hx is the high word from __getHighWord; its sign gives the sign of value.
		/// ix masks the sign bit off so magnitudes can be ordered as integers. The input falls into
		/// one of four cases: |value| &gt;= 1, |value| &lt; 0.5, value &lt;= -0.5, or value &gt;=
		/// 0.5.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		public static double Acos(double value)
		{
			double p, q, z, r, w, s, c, df;
			int hx = __getHighWord(ref value);
			int ix = hx & 0x7fffffff;

			// Magnitudes of 1 and above, including infinity and NaN, land here. Only exactly ±1,
			// where the high word matches and lx is zero, has a result: 0 for +1 and PI for -1.
			// Anything else returns (value - value) / (value - value), which is 0/0 for finite
			// input and NaN for infinity or NaN, so the result is NaN.
			if (ix >= 0x3FF00000)
			{
				int lx = __getLowWord(ref value);

				if (((ix - 0x3FF00000) | lx) == 0)
				{
					if (hx > 0) return 0.0;
					else return PI;
				}
				else return (value - value) / (value - value);
			}
			// For |value| < 0.5, acos is π/2 minus asin(value). Here asin(value) is value + value
			// * r, where r = p / q is a rational function of z = value². Magnitudes at or below
			// the tiny cutoff return HalfPI directly.
			if (ix < 0x3FE00000)
			{
				if (ix <= 0x3C600000) return HalfPI;

				z = value * value;
				p = z * (1.66666666666666657415e-01 + z * (-3.25565818622400915405e-01 + z * (2.01212532134862925881e-01 + z * (-4.00555345006794114027e-02 + z * (7.91534994289814532176e-04 + z * 3.47933107596021167570e-05)))));
				q = 1.0 + z * (-2.40339491173441421878e+00 + z * (2.02094576023350569471e+00 + z * (-6.88283971605453293030e-01 + z * 7.70381505559019352791e-02)));
				r = p / q;
				return HalfPI - (value - (6.123233995736766e-17 - value * r));
			}
			else if (hx < 0)
			{
				// For value <= -0.5, the identity acos(x) = π - 2·asin(√((1 + x) / 2)) is used. s
				// is that square root, and s plus the s·r term held in w stands for the asin.
				z = (1.0 + value) * 0.5;
				p = z * (1.66666666666666657415e-01 + z * (-3.25565818622400915405e-01 + z * (2.01212532134862925881e-01 + z * (-4.00555345006794114027e-02 + z * (7.91534994289814532176e-04 + z * 3.47933107596021167570e-05)))));
				q = 1.0 + z * (-2.40339491173441421878e+00 + z * (2.02094576023350569471e+00 + z * (-6.88283971605453293030e-01 + z * 7.70381505559019352791e-02)));
				s = Sqrt(z);
				r = p / q;
				w = r * s - 6.123233995736766e-17;
				return PI - 2.0 * (s + w);
			}
			else
			{
				// For value >= 0.5, acos(x) = 2·asin(√((1 - x) / 2)). df is s after __setLowWord
				// clears its low word. Since z equals s², c = (z - df·df) / (s + df) is about s -
				// df, so df + c stands for s while the subtraction uses the shortened value. The
				// result is 2·(df + c + s·r).
				z = (1.0 - value) * 0.5;
				s = Sqrt(z);
				df = s;
				__setLowWord(ref df, 0);
				c = (z - df * df) / (s + df);
				p = z * (1.66666666666666657415e-01 + z * (-3.25565818622400915405e-01 + z * (2.01212532134862925881e-01 + z * (-4.00555345006794114027e-02 + z * (7.91534994289814532176e-04 + z * 3.47933107596021167570e-05)))));
				q = 1.0 + z * (-2.40339491173441421878e+00 + z * (2.02094576023350569471e+00 + z * (-6.88283971605453293030e-01 + z * 7.70381505559019352791e-02)));
				r = p / q;
				w = r * s + c;
				return 2.0 * (df + w);
			}
		}
		/// <summary>
		/// Single-precision version of the same four cases. It reads all 32 bits at once with
		/// BitConverter.SingleToInt32Bits, so exactly ±1 is a single compare of ix, and its
		/// rational function has fewer terms.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		public static float Acos(float value)
		{
			float p, q, z, r, w, s, c, df;
			int hx = BitConverter.SingleToInt32Bits(value);
			int ix = hx & 0x7fffffff;

			if (ix >= 0x3F800000)
			{
				if (ix == 0x3F800000)
				{
					if (hx > 0) return 0.0f;
					else return 3.141593f;
				}
				else return (value - value) / (value - value);
			}

			if (ix < 0x3F000000)
			{
				if (ix <= 0x32800000) return HalfPIf;

				z = value * value;
				p = z * (0.16666587f + z * (-0.042743422f + z * -0.008656363f));
				q = 1.0f + z * -0.70662963f;
				r = p / q;
				return 1.5707963f - (value - (7.5497894e-08f - value * r));
			}
			else if (hx < 0)
			{
				z = (1.0f + value) * 0.5f;
				p = z * (0.16666587f + z * (-0.042743422f + z * -0.008656363f));
				q = 1.0f + z * -0.70662963f;
				s = Sqrt(z);
				r = p / q;
				w = r * s - 7.5497894e-08f;
				return PIf - 2.0f * (s + w);
			}
			else
			{
				z = (1.0f - value) * 0.5f;
				s = Sqrt(z);
				df = s;
				hx = BitConverter.SingleToInt32Bits(df);
				// Masking with 0xfffff000 clears the low 12 mantissa bits of s to form df,
				// matching the cleared low word in the double version.
				df = BitConverter.Int32BitsToSingle(hx & unchecked((int)0xfffff000));
				c = (z - df * df) / (s + df);
				p = z * (0.16666587f + z * (-0.042743422f + z * -0.008656363f));
				q = 1.0f + z * -0.70662963f;
				r = p / q;
				w = r * s + c;
				return 2.0f * (df + w);
			}
		}
	}
}
