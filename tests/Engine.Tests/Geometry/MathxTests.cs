/*
 * Compares Mathx's ports of fdlibm functions with System.Math and MathF. The inputs are fixed edge
 * cases (signed zeros, subnormals, infinities, NaN, values next to 1) and 500 seeded values from
 * about e^-30 to e^30. A result passes if it equals the runtime's result or lies within a relative
 * 1e-15, or 1e-6 for float; Cbrt has no float check.
 */
using Xunit;

namespace Ixmeno.Tests.Geometry;

public class MathxTests
{
	static readonly double[] Values = [0, -0.0, 1, -1, 2, 0.5, 0.1, 0.7, 1 - 1e-15, 1 + 1e-15, 3, 27, -8, 1000, 1e-310, 5e-324, 1e300,
		double.MaxValue, double.PositiveInfinity, double.NegativeInfinity, double.NaN, 0.999, -0.999, 0.3, -0.6, 7.5, -700, 700];

	public static TheoryData<string> Functions => ["Cbrt", "Exp", "Log", "Log2", "Log10", "Acos"];

	[Theory]
	[MemberData(nameof(Functions))]
	public void FdlibmPortsMatchTheRuntime(string name)
	{
		var (mine, runtime, mineF, runtimeF) = name switch
		{
			"Cbrt" => ((Func<double, double>)Mathx.Cbrt, (Func<double, double>)Math.Cbrt, (Func<float, float>?)null, (Func<float, float>?)null),
			"Exp" => (Mathx.Exp, Math.Exp, Mathx.Exp, MathF.Exp),
			"Log" => (Mathx.Log, Math.Log, Mathx.Log, MathF.Log),
			"Log2" => (Mathx.Log2, Math.Log2, Mathx.Log2, MathF.Log2),
			"Log10" => (Mathx.Log10, Math.Log10, Mathx.Log10, MathF.Log10),
			_ => (Mathx.Acos, Math.Acos, Mathx.Acos, MathF.Acos),
		};
		var rand = new System.Random(3);
		foreach (double v in Values.Concat(Enumerable.Range(0, 500).Select(_ => Math.Exp(rand.NextDouble() * 60 - 30))))
		{
			double want = runtime(v), got = mine(v);
			// Equals, unlike ==, makes NaN match NaN, and exact equality also covers the
			// infinities, where the relative test cannot apply.
			Assert.True(want.Equals(got) || Math.Abs(want - got) <= 1e-15 * Math.Abs(want), $"{name}({v:R}) = {got:R}, not {want:R}");
			if (mineF == null)
				continue;
			// Narrowing to float turns 1e300 and larger into infinity and subnormal doubles into
			// zero, so the float versions meet those ends too.
			float wantF = runtimeF!((float)v), gotF = mineF((float)v);
			Assert.True(wantF.Equals(gotF) || Math.Abs(wantF - gotF) <= 1e-6 * Math.Abs(wantF), $"{name}({(float)v:R}f) = {gotF:R}, not {wantF:R}");
		}
	}
}
