using System;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;
public partial struct Rect : IShapeMethods<Circle>, IShapeMethods<Line>, IShapeMethods<Ray>, IShapeMethods<Rect>, IShapeMethods<RotRect>, IShapeMethods<Sector>, IShapeMethods<Segment>, IShapeMethods<Vector2> {

	#region ContainedBy
	/// <summary>
	/// Only a zero-size rect at the point fits inside a point.
	/// </summary>
	readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 point) { return Width == 0f && Height == 0f && X == point.X && Y == point.Y; }
	#endregion

	#region IntersectsWith
	/// <summary>
	/// Inclusive, like the circle tests: a circle touching an edge intersects.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IntersectsWith(in Circle circle) { return DistanceSquaredTo(in circle.Center) <= circle.Radius.Squared(); }
	/// <summary>
	/// The segment, ray or line intersects when clipping it to the rect leaves something, which
	/// includes a touch along the border.
	/// </summary>
	public readonly bool IntersectsWith(in Segment segment) { return FindIntersection(in segment).HasValue; }
	public readonly bool IntersectsWith(in Ray ray) { return FindIntersection(in ray).HasValue; }
	public readonly bool IntersectsWith(in Line line) { return FindIntersection(in line).HasValue; }
	/// <summary>
	/// Separating-axis test over the two axes of each rect. Like the rect-rect test it is strict:
	/// rects that only touch do not intersect.
	/// </summary>
	public readonly bool IntersectsWith(in RotRect rr) {
		if(rr.Rotation == Direction.Zero) { return IntersectsWith(in rr.Rect); }
		Vector2 c1 = rr.Corner1, c2 = rr.Corner2, c3 = rr.Corner3, c4 = rr.Corner4;
		Vector2 tl = TopLeftCorner, tr = TopRightCorner, bl = BottomLeftCorner, br = BottomRightCorner;
		Mathx.SinCos((float)rr.Rotation, out float sin, out float cos);
		return Overlaps(new Vector2(1f, 0f), in tl, in tr, in bl, in br, in c1, in c2, in c3, in c4) &&
			Overlaps(new Vector2(0f, 1f), in tl, in tr, in bl, in br, in c1, in c2, in c3, in c4) &&
			Overlaps(new Vector2(cos, sin), in tl, in tr, in bl, in br, in c1, in c2, in c3, in c4) &&
			Overlaps(new Vector2(-sin, cos), in tl, in tr, in bl, in br, in c1, in c2, in c3, in c4);
	}

	/// <summary>
	/// Whether the projections of two quads onto the axis overlap by more than a point.
	/// </summary>
	private static bool Overlaps(in Vector2 axis, in Vector2 a1, in Vector2 a2, in Vector2 a3, in Vector2 a4, in Vector2 b1, in Vector2 b2, in Vector2 b3, in Vector2 b4) {
		float pa1 = axis.X * a1.X + axis.Y * a1.Y, pa2 = axis.X * a2.X + axis.Y * a2.Y, pa3 = axis.X * a3.X + axis.Y * a3.Y, pa4 = axis.X * a4.X + axis.Y * a4.Y;
		float pb1 = axis.X * b1.X + axis.Y * b1.Y, pb2 = axis.X * b2.X + axis.Y * b2.Y, pb3 = axis.X * b3.X + axis.Y * b3.Y, pb4 = axis.X * b4.X + axis.Y * b4.Y;
		float minA = Mathx.Min(Mathx.Min(pa1, pa2), Mathx.Min(pa3, pa4)), maxA = Mathx.Max(Mathx.Max(pa1, pa2), Mathx.Max(pa3, pa4));
		float minB = Mathx.Min(Mathx.Min(pb1, pb2), Mathx.Min(pb3, pb4)), maxB = Mathx.Max(Mathx.Max(pb1, pb2), Mathx.Max(pb3, pb4));
		return maxA > minB && maxB > minA;
	}
	#endregion

	#region DistanceTo
	// A rect and a segment, ray or line that miss each other are nearest at one of the rect's
	// corners or at an end of the other shape, so those are the only candidates.

	/// <summary>
	///		Calculate the distance between the rect and a <see cref="Segment"/>.
	/// </summary>
	public readonly float DistanceTo(in Segment segment) { return MathF.Sqrt(DistanceSquaredTo(in segment)); }
	/// <summary>
	///		Calculate the squared distance between the rect and a <see cref="Segment"/>.
	/// </summary>
	public readonly float DistanceSquaredTo(in Segment segment) {
		if(IntersectsWith(in segment)) { return 0f; }
		float dist = Mathx.Min(DistanceSquaredTo(in segment.Point1), DistanceSquaredTo(in segment.Point2));
		dist = Mathx.Min(dist, Mathx.Min(segment.DistanceSquaredTo(TopLeftCorner), segment.DistanceSquaredTo(TopRightCorner)));
		return Mathx.Min(dist, Mathx.Min(segment.DistanceSquaredTo(BottomLeftCorner), segment.DistanceSquaredTo(BottomRightCorner)));
	}
	/// <summary>
	///		Calculate the distance between the rect and a <see cref="Ray"/>.
	/// </summary>
	public readonly float DistanceTo(in Ray ray) { return MathF.Sqrt(DistanceSquaredTo(in ray)); }
	/// <summary>
	///		Calculate the squared distance between the rect and a <see cref="Ray"/>.
	/// </summary>
	public readonly float DistanceSquaredTo(in Ray ray) {
		if(IntersectsWith(in ray)) { return 0f; }
		float dist = DistanceSquaredTo(in ray.Point1);
		dist = Mathx.Min(dist, Mathx.Min(ray.DistanceSquaredTo(TopLeftCorner), ray.DistanceSquaredTo(TopRightCorner)));
		return Mathx.Min(dist, Mathx.Min(ray.DistanceSquaredTo(BottomLeftCorner), ray.DistanceSquaredTo(BottomRightCorner)));
	}
	/// <summary>
	///		Calculate the distance between the rect and a <see cref="Line"/>.
	/// </summary>
	public readonly float DistanceTo(in Line line) { return MathF.Sqrt(DistanceSquaredTo(in line)); }
	/// <summary>
	///		Calculate the squared distance between the rect and a <see cref="Line"/>.
	/// </summary>
	public readonly float DistanceSquaredTo(in Line line) {
		if(IntersectsWith(in line)) { return 0f; }
		float dist = Mathx.Min(line.DistanceSquaredTo(TopLeftCorner), line.DistanceSquaredTo(TopRightCorner));
		return Mathx.Min(dist, Mathx.Min(line.DistanceSquaredTo(BottomLeftCorner), line.DistanceSquaredTo(BottomRightCorner)));
	}
	#endregion
}
