/*
 * Checks how directions wrap, measure distance, interpolate and pack into 16 bits, and how arcs
 * contain, clamp and bound directions across the ±π seam.
 */
using Ixmeno.Geometry;
using Xunit;

namespace Ixmeno.Tests.Geometry;

public class AngleTests
{
	static Direction Deg(float degrees) => Direction.FromDegrees(degrees);

	/// <summary>
	/// Compares by angular distance, so 3π/2 and -π/2 count as the same direction.
	/// </summary>
	static void Near(Direction want, Direction got) => Assert.True(want.AngularDistanceTo(got) < 1e-5f, $"{want} vs {got}");

	[Fact]
	public void DirectionsWrapAndTurnAlongTheShortestArc()
	{
		// 3π/2 less a full turn is -π/2, where Up sits.
		Near(Direction.Up, new Direction(3 * MathF.PI / 2));
		Near(Direction.Left, new Direction(-MathF.PI));
		Assert.Equal(Direction.Left, new Direction(-5 * MathF.PI)); // -π - 2πk is kept at the lower bound, not +π
		// PositiveAngleTo measures only in the direction of increasing angle. Up to Right is π/2,
		// while Right back to Up goes three quarters of the way round.
		Assert.Equal(MathF.PI / 2, (float)Direction.Up.PositiveAngleTo(Direction.Right), 0.00001f);
		Assert.Equal(3 * MathF.PI / 2, (float)Direction.Right.PositiveAngleTo(Direction.Up), 0.00001f);
		// 170° and -170° are 20° apart across the wrap, so Lerp halfway lands on 180°, not on 0°.
		Assert.Equal(20f, Deg(170).AngularDistanceTo(Deg(-170)) * 180 / MathF.PI, 0.001f);
		Near(Deg(180), Direction.Lerp(Deg(170), Deg(-170), 0.5f));
		Near(Deg(-10), Direction.EaseInOut(Deg(10), Deg(-30), 0.5f));
		Near(Deg(20), Deg(0).ReconcileToward(Deg(60), 20 * MathF.PI / 180));
		Near(Deg(60), Deg(0).ReconcileToward(Deg(60), MathF.PI));
		Near(Deg(-20), Deg(0).ReconcileToward(Deg(60), -20 * MathF.PI / 180)); // the sign picks the way round
		// Sums wrap: -170° + -175° is -345°, one turn short of 15°.
		Near(Deg(15), Deg(-170) + Deg(-175));
	}

	[Fact]
	public void DirectionsRoundTripThroughSixteenBits()
	{
		for (float r = -4f; r < 4f; r += 0.001f)
		{
			var d = new Direction(r);
			ushort bits = d.ToUInt16();
			Assert.True(d.AngularDistanceTo(Direction.FromUInt16(bits)) <= 1.05f * MathF.PI / 65536); // half a step, give or take float rounding
			Assert.Equal(bits, Direction.FromUInt16(bits).ToUInt16());
		}
		Assert.Equal(0, new Direction(MathF.BitDecrement(MathF.PI)).ToUInt16()); // the top step wraps to the bottom
	}

	[Fact]
	public void ArcsContainAndClampAcrossTheWrap()
	{
		// The arc starts at 170° and runs 40° up to 210°, which is -150°. So 140° clamps to the
		// near start and -120° to the near end.
		var arc = new Arc(Deg(170), Angle.FromDegrees(40));
		Assert.True(arc.Contains(Deg(-175)));
		Assert.True(arc.Contains(Deg(170)));
		Assert.False(arc.Contains(Deg(150)));
		Near(Deg(170), arc.ClampDirection(Deg(140)));
		Near(Deg(-150), arc.ClampDirection(Deg(-120)));
		Assert.True(arc.IntersectsWith(new Arc(Deg(-160), Angle.FromDegrees(30))));
		Assert.True(new Arc(Deg(0), Angle.ThreeSixty).Contains(Deg(-90)));
		Assert.True(Arc.BoundArcs(new Arc(Deg(0), Angle.FromDegrees(180)), new Arc(Deg(90), Angle.FromDegrees(300))).Contains(Deg(-90)));
	}
}
