/*
 * Property tests for the shapes behind IShape: points, circles, lines, rays, segments, rects,
 * rotated rects and sectors. Random shapes and points come from a seeded generator, so every run
 * draws the same cases. MakeShape turns a kind number into a shape. The tests check that pair
 * queries agree both ways and that RotRect matches a corner polygon. They also cover sectors,
 * rotation about a pivot, bounding circles, collision times, grid raytracing, endpoint exclusion
 * flags and refusal of unknown or null shapes.
 */
using Ixmeno.Geometry;
using Xunit;

namespace Ixmeno.Tests.Geometry;

public class ShapeTests
{
	/// <summary>
	/// Seed 1 fixes the sequence, and xUnit builds a new class instance per test, so each test
	/// starts from the same draws.
	/// </summary>
	readonly System.Random _rand = new(1);

	float R(float min, float max) => (float)(min + _rand.NextDouble() * (max - min));

	Vector2 P() => new(R(-4, 4), R(-4, 4));

	/// <summary>
	/// Kinds are 0 point, 1 circle, 2 line, 3 ray, 4 segment, 5 rect, 6 rotated rect and 7 or more
	/// sector; the pair test treats 2 to 4 as the linear kinds.
	/// </summary>
	IShape MakeShape(int kind) => kind switch
	{
		0 => P(),
		1 => new Circle(P(), R(0.3f, 3)),
		2 => new Line(P(), P()),
		3 => new Ray(P(), P()),
		4 => new Segment(P(), P()),
		5 => new Rect(R(-4, 4), R(-4, 4), R(0.3f, 4), R(0.3f, 4)),
		6 => new RotRect(P(), new Vector2(R(0.3f, 4), R(0.3f, 4)), new Direction(R(-3.2f, 3.2f))),
		_ => new Sector(P(), R(0.3f, 4), new Direction(R(-3.2f, 3.2f)), new Angle(R(0.2f, 6.2f))),
	};

	[Fact]
	public void EveryShapePairAnswersThroughIShapeAndAgreesBothWays()
	{
		for (int i = 0; i < 3000; i++)
		{
			// i % 8 and i / 8 % 8 step through all 64 ordered kind pairs, each 46 or 47 times over
			// 3000 iterations.
			int kindA = i % 8, kindB = i / 8 % 8;
			IShape a = MakeShape(kindA), b = MakeShape(kindB);
			Assert.Equal(a.Contains(b), b.ContainedBy(a));
			bool intersects = a.IntersectsWith(b);
			Assert.Equal(intersects, b.IntersectsWith(a));
			Assert.False(a.Contains(b) && !intersects);
			float d = a.DistanceTo(b);
			// The tolerance grows with d, so it is about 0.001 near zero and relative for large
			// distances.
			Assert.Equal(d, b.DistanceTo(a), 0.001f * (1 + d));
			Assert.Equal(d * d, a.DistanceSquaredTo(b), 0.001f * (1 + d * d));
			// The strict distance check applies whenever at least one of the two shapes is not a
			// line, ray or segment.
			if (intersects)
				Assert.True(d < 1e-4f);
			else if (kindA is < 2 or > 4 || kindB is < 2 or > 4)
				Assert.True(d > 0f); // collinear lines, rays and segments count as apart at distance 0
			// When a Segment comes back, its centre must lie on both shapes. Otherwise, for two
			// linear shapes, a result must appear exactly when they intersect.
			try
			{
				IShape? found = a.FindIntersection(b);
				if (found is Segment part)
					Assert.True(a.DistanceTo(part.Center) < 1e-3f && b.DistanceTo(part.Center) < 1e-3f);
				else if (kindA is >= 2 and <= 4 && kindB is >= 2 and <= 4)
					Assert.Equal(intersects, found != null);
			}
			catch (NotSupportedException)
			{
				// Area intersections are not produced.
				Assert.True(kindA is 1 or >= 5 && kindB is 1 or >= 5 || kindA == 7 || kindB == 7);
			}
		}
	}

	[Fact]
	public void RotRectMatchesThePolygonOfItsCorners()
	{
		for (int i = 0; i < 2000; i++)
		{
			var rr = (RotRect)MakeShape(6);
			var p = P();
			Vector2[] c = [rr.Corner1, rr.Corner2, rr.Corner3, rr.Corner4];
			float edgeDistance = new[] { rr.Edge1, rr.Edge2, rr.Edge3, rr.Edge4 }.Min(e => e.DistanceTo(p));
			// Cross-product sign of each edge with the vector from that edge's start to p. A point
			// is inside when no two signs oppose, whichever way the corners wind, and a zero sign
			// counts on either side.
			var sides = Enumerable.Range(0, 4).Select(k => MathF.Sign((c[(k + 1) % 4] - c[k]).X * (p - c[k]).Y - (c[(k + 1) % 4] - c[k]).Y * (p - c[k]).X));
			bool inside = sides.All(s => s >= 0) || sides.All(s => s <= 0);
			// Points within 1e-3 of an edge skip the Contains check, since rounding can put them
			// on either side; the distance check still runs for them.
			if (edgeDistance > 1e-3f)
				Assert.Equal(inside, rr.Contains(p));
			Assert.Equal(inside ? 0f : edgeDistance, rr.DistanceTo(p), 0.001f);
			var bounds = rr.BoundingRect;
			Assert.Equal(c.Min(v => v.X), bounds.Left, 0.001f);
			// Bottom must be the largest corner y.
			Assert.Equal(c.Max(v => v.Y), bounds.Bottom, 0.001f);
		}
	}

	[Fact]
	public void SectorContainsItsApexAndTheShapesStartingThere()
	{
		var sector = new Sector(0, 0, 5, new Direction(1f), new Angle(2f));
		Assert.True(sector.Contains(Vector2.Zero));
		Assert.True(sector.IntersectsWith((IShape)Vector2.Zero));
		Assert.True(sector.Contains(new Segment(Vector2.Zero, Vector2.FromAngle(1.5f) * 4)));
		Assert.True(sector.Contains(new Sector(0, 0, 3, new Direction(1.5f), new Angle(0.5f))));
		// Read as spanning from its direction to direction plus angle, the outer sector covers 1
		// to 3 radians. The inner one at 1.5 to 2 fits, and this one at 0.5 to 1.3 reaches
		// outside.
		Assert.False(sector.Contains(new Sector(0, 0, 3, new Direction(0.5f), new Angle(0.8f))));
		var wide = new Sector(0, 0, 5, new Direction(1f), new Angle(5f));
		// A 5 radian span is more than half a turn, and a segment from the apex at angle 5 must
		// still be inside.
		Assert.True(wide.Contains(new Segment(Vector2.Zero, Vector2.FromAngle(5f) * 3)));
	}

	[Fact]
	public void RectRotatedAboutAPointKeepsItsCornersAndTurnsBack()
	{
		var rect = new Rect(1, 2, 3, 1);
		var pivot = new Vector2(-1, 0.5f);
		var rr = rect.RotateAround(pivot, 2f);
		Vector2[] want = [rect.TopLeftCorner, rect.TopRightCorner, rect.BottomRightCorner, rect.BottomLeftCorner];
		Vector2[] got = [rr.Corner1, rr.Corner2, rr.Corner3, rr.Corner4];
		for (int i = 0; i < 4; i++)
			Assert.True(want[i].RotateAround(pivot, 2f).DistanceTo(got[i]) < 1e-4f);
		// Turning back by the same angle gives an axis-aligned rect again, so its bounding rect
		// must match the original location and width 3.
		var back = rr.RotateAround(pivot, -2f).BoundingRect;
		Assert.True(back.Location.DistanceTo(rect.Location) < 1e-4f && MathF.Abs(back.Width - 3) < 1e-4f);
	}

	[Fact]
	public void BoundPointsFindsTheSmallestEnclosingCircle()
	{
		// For the 2 by 2 square the centre is 1,1 and the radius is half the diagonal, sqrt(8) / 2
		// = sqrt(2); the inner point 1,1 changes nothing.
		var c = Circle.BoundPoints(new(0, 0), new(2, 0), new(2, 2), new(0, 2), new(1, 1))!.Value;
		Assert.True(c.Center.DistanceTo(new Vector2(1, 1)) < 1e-4f);
		Assert.Equal(MathF.Sqrt(2), c.Radius, 0.0001f);
		// An obtuse triangle: its longest side is the diameter.
		c = Circle.BoundPoints(new(0, 0), new(4, 0), new(2, 1), new(1, 0.2f))!.Value;
		// With 0,0 and 4,0 as diameter the centre is 2,0. The point 2,1 is 1 away and 1,0.2 is
		// about 1.02 away, both within radius 2.
		Assert.Equal(2f, c.Radius, 0.0001f);
		Assert.Null(Circle.BoundPoints(new List<Vector2>()));
	}

	[Theory]
	[InlineData(-5, 0, true, 3)]   // closing in: touches at distance 2 from the centre
	[InlineData(5, 0, false, 0)]   // moving away
	[InlineData(-5, 3, false, 0)]  // passing by
	[InlineData(0.5f, 0, true, 0)] // already inside
	public void FindCollisionTimeSolvesForTheFirstTouch(float x, float y, bool hits, float time)
	{
		// Both move; only the relative velocity (1, 0) matters.
		var circleVel = new Vector2(-0.5f, 2f);
		// At y = 3 the closest approach is 3, beyond radius 2, so there is no hit. From x = -5 the
		// gap of 3 to the circle edge closes at speed 1 in time 3.
		Assert.Equal(hits, Circle.FindCollisionTime(new Vector2(x, y), new Vector2(0.5f, 2f), new Circle(0, 0, 2), circleVel, out float t));
		if (hits)
			Assert.Equal(time, t, 0.0001f);
	}

	[Fact]
	public void RaytraceWalksTheCellsFromStartToEnd()
	{
		for (int i = 0; i < 3000; i++)
		{
			// Quarter steps put many ends and crossings exactly on grid lines and corners.
			var a = new Vector2(_rand.Next(-40, 40) / 4f, _rand.Next(-40, 40) / 4f);
			var b = new Vector2(_rand.Next(-40, 40) / 4f, _rand.Next(-40, 40) / 4f);
			var seg = new Segment(a, b);
			// The enumerable, list-filling and callback forms of Raytrace must give the same cells
			// in the same order.
			var cells = seg.Raytrace().ToList();
			var listed = new List<IntVector2>();
			seg.Raytrace(listed);
			var called = new List<IntVector2>();
			seg.Raytrace((IntVector2 cell, ref bool stop) => called.Add(cell));
			Assert.Equal(cells, listed);
			Assert.Equal(cells, called);
			// The walk must begin in the cell holding the start point and end in the cell holding
			// the end point.
			Assert.Equal(new IntVector2((int)MathF.Floor(a.X), (int)MathF.Floor(a.Y)), cells[0]);
			Assert.Equal(new IntVector2((int)MathF.Floor(b.X), (int)MathF.Floor(b.Y)), cells[^1]);
			// Consecutive cells must share an edge, so Manhattan distance 1 rules out diagonal
			// jumps and repeats.
			for (int k = 1; k < cells.Count; k++)
				Assert.Equal(1, cells[k].ManhattanDistanceTo(cells[k - 1]));
			// 65 evenly spaced samples along the segment. Any sample with x or y on a grid line is
			// skipped, and every other sample's cell must be listed.
			for (int k = 0; k <= 64; k++)
			{
				var p = Vector2.Lerp(a, b, k / 64f);
				if (p.X != MathF.Floor(p.X) && p.Y != MathF.Floor(p.Y)) // a grid corner touches four cells
					Assert.Contains(new IntVector2((int)MathF.Floor(p.X), (int)MathF.Floor(p.Y)), cells);
			}
		}
		var stopped = new List<IntVector2>();
		// The callback sets stop after the second cell, so the walk across cells 0 to 5 must end
		// there.
		new Segment(new(0.5f, 0.5f), new(5.5f, 0.5f)).Raytrace((IntVector2 cell, ref bool stop) => { stopped.Add(cell); stop = stopped.Count == 2; });
		Assert.Equal(2, stopped.Count);
	}

	[Theory]
	[InlineData(false, false, false, true)]
	[InlineData(true, false, false, true)]
	[InlineData(false, true, false, false)]
	[InlineData(false, false, true, false)]
	public void EndpointFlagsExcludeTheirOwnEndOnly(bool excludeOur1, bool excludeOur2, bool excludeTheir1, bool hits)
	{
		// b and the ray start where a ends.
		var a = new Segment(new Vector2(0, 0), new Vector2(1, 0));
		var b = new Segment(new Vector2(1, 0), new Vector2(1, 1));
		var ray = new Ray(new Vector2(1, 0), new Vector2(1, 5));
		// a's end 2 is the point where b and the ray begin. Excluding a's start keeps the hit,
		// while excluding either copy of the shared point removes it, with the arguments swapped
		// for the reverse call.
		Assert.Equal(hits, a.FindIntersection(b, excludeOur1, excludeOur2, excludeTheir1, false) != null);
		Assert.Equal(hits, b.FindIntersection(a, excludeTheir1, false, excludeOur1, excludeOur2) != null);
		// The ray overloads take one flag for the ray, since a ray has only its start as an end.
		Assert.Equal(hits, a.FindIntersection(ray, excludeOur1, excludeOur2, excludeTheir1) != null);
		Assert.Equal(hits, ray.FindIntersection(a, excludeTheir1, excludeOur1, excludeOur2) != null);
		Assert.Equal(hits, a.IntersectsWith(ray, excludeOur1, excludeOur2, excludeTheir1));
	}

	/// <summary>
	/// A shape kind the library has no case for; it answers trivially so only the library side of
	/// each call is exercised.
	/// </summary>
	sealed class OtherShape : IShape
	{
		public bool Contains(in IShape s) => false;
		public bool ContainedBy(in IShape s) => false;
		public bool IntersectsWith(in IShape s) => false;
		public IShape? FindIntersection(in IShape s) => null;
		public float DistanceTo(in IShape s) => 0;
		public float DistanceSquaredTo(in IShape s) => 0;
	}

	[Fact]
	public void UnknownAndMissingShapesAreRefused()
	{
		// Circle and point queries, and TransformShape, must throw NotSupportedException for the
		// unknown kind and ArgumentNullException for null.
		IShape circle = new Circle(0, 0, 1), point = Vector2.One;
		Assert.Throws<NotSupportedException>(() => circle.Contains(new OtherShape()));
		Assert.Throws<NotSupportedException>(() => point.DistanceTo(new OtherShape()));
		Assert.Throws<NotSupportedException>(() => Matrix.Identity.TransformShape<IShape>(new OtherShape()));
		Assert.Throws<ArgumentNullException>(() => circle.IntersectsWith(null!));
		Assert.Throws<ArgumentNullException>(() => point.ContainedBy(null!));
	}
}
