using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using String = System.String;

namespace Ixmeno;

/// <summary>
/// Utilitity functions for performing common math operations.
/// </summary>
public static partial class Mathx
{
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static long EaseOut(Range<long> range, double t) => EaseOut(range.Min, range.Max, t);
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static long EaseOut(Range<long> range, float t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// The clamped t is mapped to 1 - (1 - t)^3, which rises steeply at the start and flattens
	/// toward to. Example: from 0, to 100, t 0.5 gives a factor of 0.875 and a result of 87. to -
	/// from is unsigned, so from must not exceed to.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong EaseOut(ulong from, ulong to, double t)
	{
		// Clamping first keeps the cubed factor within 0..1, so the result stays between from and
		// to.
		t   = Min(Max(t, 0.0), 1.0);
		t  -= 1.0;
		// (t - 1)^3 lies in -1..0, and adding 1 brings it back to 0..1. The slope is 3 at t = 0
		// and 0 at t = 1.
		t   = t * t * t + 1.0;
		// The cast truncates toward zero, so to is reached only at t exactly 1.
		var delta = (ulong)((to - from) * t);
		return delta + from;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong EaseOut(ulong from, ulong to, float t)
	{
		t   = Min(Max(t, 0f), 1f);
		t  -= 1f;
		t   = t * t * t + 1f;
		// The float factor is applied to the unsigned span. Truncation means the result reaches to
		// only at t = 1.
		var delta = (ulong)((to - from) * t);
		return delta + from;
	}
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an unsigned integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong EaseOut(Range<ulong> range, double t) => EaseOut(range.Min, range.Max, t);
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an unsigned integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong EaseOut(Range<ulong> range, float t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation of exponential ease-out.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EaseOut(int from, int to, double t)
	{
		t   = Min(Max(t, 0.0), 1.0);
		t  -= 1.0;
		t   = t * t * t + 1.0;
		// to - from is computed in int, so the span must fit in an int. For a descending range the
		// truncation rounds toward from. Example: from 100, to 0, t 0.5 gives a delta of -87 and a
		// result of 13.
		var delta = (int)((to - from) * t);
		return delta + from;
	}
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation of exponential ease-out.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EaseOut(int from, int to, float t)
	{
		t   = Min(Max(t, 0f), 1f);
		t  -= 1f;
		t   = t * t * t + 1f;
		// Same int span rule as the double overload: to - from must fit in an int.
		var delta = (int)((to - from) * t);
		return delta + from;
	}
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EaseOut(Range<int> range, double t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EaseOut(Range<int> range, float t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation of exponential ease-out.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint EaseOut(uint from, uint to, double t)
	{
		t   = Min(Max(t, 0.0), 1.0);
		t  -= 1.0;
		t   = t * t * t + 1.0;
		// The uint subtraction requires from <= to.
		var delta = (uint)((to - from) * t);
		return delta + from;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint EaseOut(uint from, uint to, float t)
	{
		t   = Min(Max(t, 0f), 1f);
		t  -= 1f;
		t   = t * t * t + 1f;
		// The uint subtraction requires from <= to.
		var delta = (uint)((to - from) * t);
		return delta + from;
	}
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an unsigned integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint EaseOut(Range<uint> range, double t) => EaseOut(range.Min, range.Max, t);
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an unsigned integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint EaseOut(Range<uint> range, float t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// Widening to int keeps the span from overflowing. The cast back to short is exact because the
	/// result stays between from and to.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short EaseOut(short from, short to, double t) => (short)EaseOut((int)from, (int)to, t);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short EaseOut(short from, short to, float t) => (short)EaseOut((int)from, (int)to, t);
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short EaseOut(Range<short> range, double t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short EaseOut(Range<short> range, float t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// This goes through the uint overload, so from must not exceed to. The narrowing cast back is
	/// exact because the result stays between from and to.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort EaseOut(ushort from, ushort to, double t) => (ushort)EaseOut((uint)from, (uint)to, t);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort EaseOut(ushort from, ushort to, float t) => (ushort)EaseOut((uint)from, (uint)to, t);
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an unsigned integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort EaseOut(Range<ushort> range, double t) => EaseOut(range.Min, range.Max, t);
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an unsigned integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort EaseOut(Range<ushort> range, float t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// This uses the uint path, so from &lt;= to is required. The result fits back into a byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte EaseOut(byte from, byte to, double t) => (byte)EaseOut((uint)from, (uint)to, t);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte EaseOut(byte from, byte to, float t) => (byte)EaseOut((uint)from, (uint)to, t);
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an unsigned integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte EaseOut(Range<byte> range, double t) => EaseOut(range.Min, range.Max, t);
	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an unsigned integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte EaseOut(Range<byte> range, float t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// This goes through int, so descending ranges work. The result stays between from and to and
	/// fits back into an sbyte.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte EaseOut(sbyte from, sbyte to, double t) => (sbyte)EaseOut((int)from, (int)to, t);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte EaseOut(sbyte from, sbyte to, float t) => (sbyte)EaseOut((int)from, (int)to, t);

	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte EaseOut(Range<sbyte> range, double t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// Evaluate a <b>value</b> on an exponential ease-out curve that has been clamped between 0.0 and 1.0, then project to an integer range specified by <b>range</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte EaseOut(Range<sbyte> range, float t) => EaseOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double EaseInOut(double from, double to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double EaseInOut(Range<double> range, double t) => EaseInOut(range.Min, range.Max, t);
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float EaseInOut(float from, float to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));	
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float EaseInOut(Range<float> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static long EaseInOut(long from, long to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static long EaseInOut(long from, long to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static long EaseInOut(Range<long> range, double t) => EaseInOut(range.Min, range.Max, t);
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static long EaseInOut(Range<long> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong EaseInOut(ulong from, ulong to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong EaseInOut(ulong from, ulong to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong EaseInOut(Range<ulong> range, double t) => EaseInOut(range.Min, range.Max, t);
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong EaseInOut(Range<ulong> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EaseInOut(int from, int to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EaseInOut(int from, int to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EaseInOut(Range<int> range, double t) => EaseInOut(range.Min, range.Max, t);
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EaseInOut(Range<int> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint EaseInOut(uint from, uint to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint EaseInOut(uint from, uint to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint EaseInOut(Range<uint> range, double t) => EaseInOut(range.Min, range.Max, t);
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint EaseInOut(Range<uint> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short EaseInOut(short from, short to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short EaseInOut(short from, short to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short EaseInOut(Range<short> range, double t) => EaseInOut(range.Min, range.Max, t);
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static short EaseInOut(Range<short> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort EaseInOut(ushort from, ushort to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort EaseInOut(ushort from, ushort to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort EaseInOut(Range<ushort> range, double t) => EaseInOut(range.Min, range.Max, t);
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort EaseInOut(Range<ushort> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte EaseInOut(byte from, byte to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte EaseInOut(byte from, byte to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte EaseInOut(Range<byte> range, double t) => EaseInOut(range.Min, range.Max, t);
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte EaseInOut(Range<byte> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte EaseInOut(sbyte from, sbyte to, double t) => Lerp(from, to, t * t * (3.0 - (2.0 * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte EaseInOut(sbyte from, sbyte to, float t) => Lerp(from, to, t * t * (3.0f - (2.0f * t)));
	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte EaseInOut(Range<sbyte> range, double t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp <b>t</b> to the range 0.0, 1.0, then produce a value corresponding to the linear interpolation from <b>from</b> to <b>to</b> of a smoothstep curve.
	/// </summary>
	/// <remarks>
	/// This function implements the cubic Hermite interpolation: <c>3t^2 - 2t^3</c>.
	/// Compare with <see cref="EaseOut"/>, which produces an exponential curve.
	/// The cubic interpolator provides the instantaneous rate of change of <c>0</c> at <c>t = 0</c> and <c>t = 1</c>, and maximal rate of change at <c>t = 0.5</c>.
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte EaseInOut(Range<sbyte> range, float t) => EaseInOut(range.Min, range.Max, t);

	/// <summary>
	/// Clamp t to the range 0.0, 1.0, then return the linear interpolation factor for which <b>from</b> and <b>to</b> project to <b>0.0</b> and <b>1.0</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double InverseLerp(double from, double to, double value)
	{
		// Equal endpoints would divide by zero. Instead, value is classed as at-or-below (0) or
		// above (1).
		if (from == to)
		{
			if (value <= from) return 0.0;
			else               return 1.0;
		}
		// Example: from 10, to 20, value 15 gives 0.5, and value 25 gives 1.5 before clamping to
		// 1. Descending ranges work too: from 20 to 10 with value 15 also gives 0.5.
		var v = (value - from) / (to - from);
		return Min(Max(v, 0.0), 1.0);
	}
	/// <summary>
	/// Clamp t to the range 0.0, 1.0, then return the linear interpolation factor for which <b>from</b> and <b>to</b> project to <b>0.0</b> and <b>1.0</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double InverseLerp(Range<double> range, double value) => InverseLerp(range.Min, range.Max, value);

	/// <summary>
	/// Clamp t to the range 0.0, 1.0, then return the linear interpolation factor for which <b>from</b> and <b>to</b> project to <b>0.0</b> and <b>1.0</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float InverseLerp(float from, float to, float value)
	{
		// For equal endpoints the same at-or-below/above rule applies as in the double overload.
		if (from == to)
		{
			if (value <= from) return 0f;
			else               return 1f;
		}
		var v = (value - from) / (to - from);
		return Min(Max(v, 0f), 1f);
	}
	/// <summary>
	/// Clamp t to the range 0.0, 1.0, then return the linear interpolation factor for which <b>from</b> and <b>to</b> project to <b>0.0</b> and <b>1.0</b>.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float InverseLerp(Range<float> range, float value) => InverseLerp(range.Min, range.Max, value);

	/// <summary>
	/// Return the linear interpolation factor for which <b>from</b> and <b>to</b> project to <b>0.0</b> and <b>1.0</b>.  <i>(No value is clamped.)</i>
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double UnclampedInverseLerp(double from, double to, double value) => (value - from) / (to - from);
	/// <summary>
	/// Return the linear interpolation factor for which <b>from</b> and <b>to</b> project to <b>0.0</b> and <b>1.0</b>.  <i>(No value is clamped.)</i>
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double UnclampedInverseLerp(Range<double> range, double value) => UnclampedInverseLerp(range.Min, range.Max, value);

	/// <summary>
	/// Return the linear interpolation factor for which <b>from</b> and <b>to</b> project to <b>0.0</b> and <b>1.0</b>.  <i>(No value is clamped.)</i>
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float UnclampedInverseLerp(float from, float to, float value) => (value - from) / (to - from);
	/// <summary>
	/// Return the linear interpolation factor for which <b>from</b> and <b>to</b> project to <b>0.0</b> and <b>1.0</b>.  <i>(No value is clamped.)</i>
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float UnclampedInverseLerp(Range<float> range, float value) => UnclampedInverseLerp(range.Min, range.Max, value);

	/// <summary>
	/// Special bases are settled before the division. NaN in either argument is returned as is.
	/// Base 1 always gives NaN. Base 0 or +infinity gives NaN unless value is 1, which falls
	/// through to the division and yields a zero.
	/// </summary>
	public static double Log(double value, double logBase)
	{
		if (Double.IsNaN(value)) return value;
		if (Double.IsNaN(logBase)) return logBase;
		// Log(1) is zero, so dividing by it would produce an infinity instead of NaN.
		if (logBase == 1.0d) return Double.NaN;
		if (value != 1.0d && (logBase == 0.0d || Double.IsPositiveInfinity(logBase))) return Double.NaN;

		return Log(value) / Log(logBase);
	}
	public static float Log(float value, float logBase)
	{
		if (Single.IsNaN(value)) return value;
		if (Single.IsNaN(logBase)) return logBase;
		if (logBase == 1.0f) return Single.NaN;
		// The float base is widened for the infinity test, and the outcome matches testing it as a
		// float.
		if (value != 1.0f && (logBase == 0.0f || Double.IsPositiveInfinity(logBase))) return Single.NaN;

		return Log(value) / Log(logBase);
	}

	/// <remarks>
	/// Based on fdlibm implementation of the IEEE 754-2008 natural logarithm:
	/// <code>e_log.c</code>
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static double Log(double value)
	{
		__extractWords(out int hx, out int lx, ref value);

		int k  = 0;
		// A value below 0x00100000 means the exponent field is zero, which is true for zero and
		// subnormals. Because hx is signed, every negative input also lands here.
		if (hx < 0x00100000) 
		{
			// The sign bit is masked off, so both +0 and -0 return negative infinity.
			if (((hx & 0x7FFFFFFF) | lx) == 0) return Double.NegativeInfinity;
			// For a negative non-zero input, (value - value) / 0 is 0/0, which gives NaN under
			// IEEE 754 without any explicit constant.
			if (hx < 0) return ((value-value) / 0.0d);
			// The scale factor is 2 to the 54th, and k drops by 54 to cancel it. The multiply and
			// the k adjustment must change together. Scaling lifts a subnormal into the normal
			// range so the exponent field can be read.
			k   -= 54;
			value   *= 1.80143985094819840e+16d;
			// The scaling changed the exponent, so hx must be read again before k is derived from
			// it.
			hx      = __getHighWord(ref value);
		}
		// The exponent is all ones here, meaning infinity or NaN. value + value returns +infinity
		// unchanged and turns a NaN into a quiet NaN. Negative infinity never reaches this line
		// because its hx is negative.
		if (hx >= 0x7FF00000) return value + value;
		k += (hx >> 20) - 1023;
		hx &= 0x000FFFFF;
		// The carry into bit 20 happens for mantissas at or above 0x100000 - 0x95F64. Those values
		// are rebuilt with the next lower exponent, i.e. halved, and k gains one to compensate.
		// The split keeps f = value - 1 small on both sides of zero.
		int i = (hx + 0x95F64) & 0x00100000;
		// Only the exponent bits are rewritten. The mantissa stays untouched, so log(value) = k *
		// ln 2 + log(1 + f) holds exactly for the reduced value.
		__setHighWord(ref value, hx | (i ^ 0x3FF00000));	/* normalize x or x/2 */
		k += (i >> 20);
		var f = value - 1.0d;
		// This test picks mantissas within a few units of an exponent boundary. There the short
		// series below is accurate enough and the polynomial is skipped.
		if ((0x000FFFFF & (2 + hx)) < 3) 
		{	/* |f| < 2**-20 */
			// An exact power of two leaves f at zero, so the result is k * ln 2. The constant is
			// added as a high part plus a tiny low part so that the product with k loses as little
			// as possible.
			if (f == 0.0d) if (k == 0) return 0.0d; 
							else return k * 0.6931471803691238d + k * 1.9082149292705877e-10d;

			// This is f^2/2 - f^3/3, so the return is log(1+f) to third order.
			var R0 = f*f * (0.5d - (0.33333333333333333d*f));
			if (k == 0) return f - R0; 
			else        return k * 0.6931471803691238d - ((R0 - (k * 1.9082149292705877e-10d)) - f);
		} 

		// With s = f/(2+f), log(1+f) = 2s + 2s^3/3 + 2s^5/5 + ... . z = s^2 and w = s^4 split that
		// series into two halves, t1 and t2, which are evaluated independently.
		var s = f/(2.0d + f);
		var  dk = (double)k;
		var  z = s*s;
		
		// i and j are both non-negative only while hx sits between 0x6147A and 0x6B851, so i | j
		// is positive only in that band. That band is the part of the mantissa where |f| is
		// largest, and it takes the branch that subtracts hfsq.
		i    = hx - 0x6147A;
		var  w = z*z;
		var  j = 0x6B851 - hx;
		var  t1= w * (0.3999999999940942d + (w * (0.22222198432149784d + (w * 0.15313837699209373d))));
		var  t2= z * (0.6666666666666735d + (w * (0.2857142874366239d + (w * (0.1818357216161805d + (w * 0.14798198605116586d))))));
		
		i |= j;
		
		// hfsq is f^2/2, the leading correction subtracted from f.
		var hfsq = 0.5d * f * f;
		var R    = t2 + t1;

		if (i > 0) 
		{
			if (k == 0) 
				return f - (hfsq - s * (hfsq + R));
			else 
				return
					dk * 0.6931471803691238d - 
					((hfsq - ((s * (hfsq + R)) + (dk * 1.9082149292705877e-10d))) - f);
		} 
		if (k == 0) 
		{
			return f - (s * (f - R));
		}
		return dk * 0.6931471803691238d - ((s * (f - R)) - (dk * 1.9082149292705877e-10d) - f);
	}

	/// <remarks>
	/// Based on fdlibm implementation of the IEEE 754-2008 natural logarithm:
	/// <code>e_logf.c</code>
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static float Log(float value)
	{
		int hx = BitConverter.SingleToInt32Bits(value);
		int k  = 0;
	
		// A value below 0x00800000 catches zero, subnormals and, through the sign bit, every
		// negative float.
		if (hx < 0x00800000) 
		{
			if ((hx & 0x7fffffff) == 0)  return Single.NegativeInfinity;
			if (hx < 0) return ((value - value) / 0.0f);
			// The scale factor is 2 to the 25th (33554432), so k drops by 25 to cancel it. Keep
			// the two in step.
			k      -= 25;
			value  *= 3.3554432e+07f;
			hx      = BitConverter.SingleToInt32Bits(value);
		}
		// This is the infinity/NaN case. -infinity was already caught by the negative test above.
		if (hx >= 0x7f800000) return value + value;
		k += (hx>>23) - 127;
		hx &= 0x007fffff;
		// Same split as the double version. A carry into bit 23 selects x/2, and k is raised by
		// one in that case.
		int  i = (hx + (0x4afb20)) & 0x800000;
		value  = BitConverter.Int32BitsToSingle(hx | (i ^ 0x3f800000));	// normalize x or x/2
		k += (i>>23);
		var  f = value - 1.0f;
	    
		// This is the float counterpart of the near-1 test. Only the two-term series is used
		// inside it.
		if ((0x007fffff&(0x8000+hx)) < 0xC000) 
		{	/* |value-1| < 2**-9 ~= 1.953125E-3 0.0019574165344238282700 */
			// 0.998047 < value < 1.001953 (approx.)
			if (f == 0.0f) 
			{
				if (k == 0) 
				{
					return 0.0f; 
				}
				else 
				{
					// k is an integer, so the result is k * ln 2 built from a high and a low float
					// part.
					var  dk0 = (float)k;
					return dk0 * 0.6931381f + dk0 * 9.058001e-06f;
				}
			}
			// This is f^2/2 - f^3/3, the short series for f near zero.
			var  R0 = (f * f) * (0.5f - 0.33333333f * f);
			
			if (k == 0) return f - R0; 
			else 
			{
				var  dk1 = (float)k;
				return dk1 * 0.6931381f - ((R0 - (dk1 * 9.058001e-06f)) - f);
			}
		} 
	    
		// Same s = f/(2+f) series as the double version, with fewer polynomial terms for float
		// precision.
		var  s = f/(2.0f + f);
		var  dk = (float)k;
		var  z = s*s; 
		// Same band test as the double version: i | j is positive only while hx lies between
		// 0x30A3D0 and 0x35C288.
		i      = hx - 0x30A3D0;
		var  w = z*z;
		var  j = 0x35C288 - hx;
		var  t1= w * (0.40000972f + (w * 0.24279079f));
		var  t2= z * (0.6666666f + (w * 0.28498787f));
		
		i |= j;

		var  hfsq = 0.5f * f * f;
		var  R    = t2 + t1;

		if (i > 0) 
		{
			if (k == 0) 
				return f - (hfsq - s * (hfsq + R));
			else 
				return
					dk * 0.6931381f - 
					((hfsq - ((s * (hfsq + R)) + (dk * 9.058001e-06f))) - f);
		} 
		if (k == 0) 
		{
			return f - (s * (f - R));
		}
		return dk * 0.6931381f - ((s * (f - R)) - (dk * 9.058001e-06f) - f);
	}

	/// <remarks>
	/// Based on fdlibm implementation of the IEEE 754-2008 base-10 logarithm:
	/// <code>e_log10.c</code>
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static double Log10(double value)
	{
		__extractWords(out int hx, out int lx, ref value);

		int k  = 0;
		if (hx < 0x00100000) 
		{
			if (((hx & 0x7FFFFFFF) | lx) == 0) return Double.NegativeInfinity;
			if (hx < 0) return ((value-value)/0.0d);
			// Same subnormal rescale as Log: multiply by 2 to the 54th and take 54 off k.
			k    -= 54;
			value   *= 1.80143985094819840e+16d;
			hx       = __getHighWord(ref value);
		}
		if (hx >= 0x7FF00000) return (value + value);
		// An exact 1.0 returns +0 before reduction, so log10(1) is exactly zero rather than a
		// rounding residue.
		if ((hx == 0x3FF00000) && (lx == 0)) return (0.0d);

		k += ((hx >> 20)-1023);
		hx &= 0x000FFFFF;

		int  i = (hx+0x95F64) & 0x00100000;
		__setHighWord(ref value, hx | (i ^ 0x3FF00000));	/* normalize x or x/2 */
		k += (i >> 20);
		// y is the binary exponent. Its contribution to the result is y * log10(2).
		var  y = (double)(k);
		var  f = value - 1.0d;
		var  hfsq = 0.5d * f * f;
		var  hi = f - hfsq;
		// The low 32 bits of hi are cleared so its products with the constants below round less.
		// Whatever hi drops is carried in lo.
		__setLowWord(ref hi, 0);
		
		// lo collects f - hi - hfsq plus the helper's term, and from here on hi + lo stands for
		// log(1 + f).
		var  lo = f - hi - hfsq + __k_log1p(f);

		// log10(x) = k * log10(2) + log(1 + f) / ln 10. Each factor is applied as a large part
		// plus a small correction part.
		var val_hi = hi * 0.4342944818781689d;
		var  y2 = y * 0.30102999566361177d;
		var  val_lo = (y * 3.694239077158931e-13d) +
				((lo + hi) * 2.5082946711645275e-11d) +
				(lo * 0.4342944818781689d);

		// w is the rounded sum of the two large terms. (y2 - w) + val_hi recovers the rounding
		// error of that sum, and it is added back into val_lo.
		var  w  = y2 + val_hi;
		val_lo += (y2 - w) + val_hi;

		return val_lo + w;
	}

	/// <remarks>
	/// Based on fdlibm implementation of the IEEE 754-2008 base-10 logarithm:
	/// <code>e_log10f.c</code>
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static float Log10(float value)
	{
		int hx = BitConverter.SingleToInt32Bits(value);
		
		int k  = 0;
		if (hx < 0x00800000) 
		{
			if ((hx & 0x7FFFFFFF) == 0) return Single.NegativeInfinity;
			if (hx < 0) return ((value - value) / 0.0f);
			k    -= 25;
			value   *= 3.3554432e+07f;
			hx       = BitConverter.SingleToInt32Bits(value);
		}
		if (hx >= 0x7f800000) return value + value;
		// An exact 1.0f returns zero before any arithmetic.
		if (hx == 0x3f800000) return 0.0f;

		k += ((hx >> 23)-127);
		hx &= 0x007fffff;

		int i  = (hx + (0x4afb0d)) & 0x00800000;
		value   = BitConverter.Int32BitsToSingle(hx | (i ^ 0x3f800000));	/* normalize x or x/2 */
		k += (i >> 23);
		var  y = (float)(k);
		
		var  f    = value - 1.0f;
		var  hfsq = 0.5f * f * f;
	    
		// Masking the low 12 bits gives hi a short mantissa, and lo picks up the difference.
		var  hi = BitConverter.Int32BitsToSingle(BitConverter.SingleToInt32Bits(f - hfsq) & (-1 << 12));
		var  lo = f - hi - hfsq + __k_log1pf(f);

		// The small correction terms come first and the large y * log10(2) term comes last, which
		// limits rounding in the partial sums.
		return (y * 7.903415e-07f) + ((lo + hi) * -3.168997e-05f) + (lo * 0.43432617f) + (hi * 0.43432617f) + (y * 0.3010292f);
	}
	/// <remarks>
	/// Based on fdlibm implementation of the IEEE 754-2008 base-2 logarithm:
	/// <code>e_log2.c</code>
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static double Log2(double value)
	{
		__extractWords(out int hx, out int lx, ref value);
		
		var k  = 0;
		if (hx < 0x00100000) 
		{
			if (((hx & 0x7FFFFFFF) | lx) == 0) return Double.NegativeInfinity;
			if (hx < 0) return ((value-value) / 0.0d);
			// Same subnormal rescale as Log: multiply by 2 to the 54th and take 54 off k.
			k    -= 54;
			value   *= 1.80143985094819840e+16d;
			hx       = __getHighWord(ref value);
		}
		if (hx >= 0x7FF00000) return value + value;
		// An exact 1.0 returns zero directly.
		if (hx == 0x3FF00000 && lx == 0) return 0.0d; // log(+-1)=+-0
		k += (hx >> 20) - 1023;
		hx &= 0x000FFFFF;

		int i  = (hx + 0x95F64) & 0x00100000;
		__setHighWord(ref value, hx | (i ^ 0x3FF00000));	/* normalize x or x/2 */
		k += (i >> 20);
		var  y = (double)k;
		var  f = value - 1.0d;
		var  hfsq = 0.5d * f * f;
		var  hi = f - hfsq;
		__setLowWord(ref hi, 0);

		var  lo = f - hi - hfsq + __k_log1p(f);

		// log2(x) = k + log(1 + f) / ln 2. k enters exactly, since log2 of 2^k is k.
		var val_hi = hi * 1.4426950407214463d;
		var val_lo = ((lo + hi) * 1.6751713164886512e-10d) + (lo * 1.4426950407214463d);
		// The same compensated addition recovers the rounding of y + val_hi.
		var  w  = y + val_hi;
		val_lo += (y - w) + val_hi;

		return val_lo + w;
	}

	/// <remarks>
	/// Based on fdlibm implementation of the IEEE 754-2008 base-2 logarithm:
	/// <code>e_log2f.c</code>
	/// </remarks>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static float Log2(float value)
	{
		var hx = BitConverter.SingleToInt32Bits(value);
		
		var k  = 0;
		if (hx < 0x00800000) 
		{
			if ((hx & 0x7FFFFFFF) == 0) return Single.NegativeInfinity;
			if (hx < 0) return ((value - value)/0.0f);
			// Same subnormal rescale as the float Log: multiply by 2 to the 25th and take 25 off
			// k.
			k    -= 25;
			value   *= 3.3554432e+07f;
			hx       = BitConverter.SingleToInt32Bits(value);
		}
		if (hx >= 0x7f800000) return value + value;
		if (hx == 0x3f800000) return 0.0f;	/* log(+-1)=+-0 */
		k += ((hx >> 23) - 127);
		hx &= 0x007fffff;

		var i  = (hx + (0x4afb0d))&0x800000;
		value   = BitConverter.Int32BitsToSingle(hx | (i ^ 0x3f800000));	/* normalize x or x/2 */
		k += (i>>23);
		var  y = (float)k;
		var  f = value - 1.0f;
		var  hfsq = 0.5f * f * f;
		var  hi = BitConverter.Int32BitsToSingle(BitConverter.SingleToInt32Bits(f - hfsq) & (-1 << 12));
		var  lo = f - hi - hfsq + __k_log1pf(f);

		// y is added last because it is an exact integer and usually the largest term.
		return
			(lo + hi) * -0.00017605285f + 
			lo    * 1.4428711f + 
			hi    * 1.4428711f + 
			y;
	}
	
	/// <summary>
	/// This is a binary search for the highest set bit, so the result is floor(log2(value)). Each
	/// step halves the remaining width. Example: 1000 is at least 256, so r becomes 8 and value
	/// becomes 3; 3 is at least 2, so r becomes 9.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static long Log2(long value)
	{
		// Zero and negative inputs have no integer logarithm, and -1 marks them. No valid input
		// returns -1, because value 1 returns 0.
		if (value <= 0)
			return -1;

		var r = 0;

		if (value >= 4294967296L)  { r += 32;  value >>= 32; }
		if (value >= 65536L     )  { r += 16;  value >>= 16; }
		if (value >= 256L       )  { r +=  8;  value >>=  8; }
		if (value >= 16L        )  { r +=  4;  value >>=  4; }
		if (value >= 4L         )  { r +=  2;  value >>=  2; }
		// This is the last step, so no shift is needed after it.
		if (value >= 2L         )  { r +=  1; }

		return r;
	}
	/// <summary>
	/// This is the same bit search for unsigned input. The result is at most 63.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	public static ulong Log2(ulong value)
	{
		// Only zero reaches this branch. UInt64.MaxValue marks it, a value no real input can
		// produce.
		if (value <= 0)
			return UInt64.MaxValue;

		var r = 0u;

		if (value >= 4294967296ul)  { r += 32;  value >>= 32; }
		if (value >= 65536ul     )  { r += 16;  value >>= 16; }
		if (value >= 256ul       )  { r +=  8;  value >>=  8; }
		if (value >= 16ul        )  { r +=  4;  value >>=  4; }
		if (value >= 4ul         )  { r +=  2;  value >>=  2; }
		if (value >= 2ul         )  { r +=  1; }

		return r;
	}
}
