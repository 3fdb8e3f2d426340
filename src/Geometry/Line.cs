/*
 * Represents an infinite 2D line through two stored points, Point1 and Point2, which are its only
 * state. Every derived value, test and transform is computed from those points on demand, and
 * nothing is cached. The implicit coefficients A, B and C give the equation Ax + By + C = 0, and
 * the explicit slope and intercept and SolveX/SolveY are built on them. Collision queries either
 * handle the other shape directly, delegate to that shape's own method with this line as the
 * argument, or hand interface-typed shapes to GeometryHelpers. Point and containment tests compare
 * distances to exactly zero, so they carry no floating-point tolerance.
 */
using System;
using System.Runtime.CompilerServices;
using Ixmeno.Developer.Editing;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;

namespace Ixmeno.Geometry
{

[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
public partial struct Line :
	 I2DShape, IEquatable<Line>, IComparable, IComparable<Line>, IFormattable,
	 IShapeCardinalMethods
{
#region Data
	/// <summary>
	/// First defining point of the line. If Point1 equals Point2, A and B are both zero, and
	/// IsVertical and IsHorizontal are both true.
	/// </summary>
	[Editable][Serialize(InheritMember = true)][PortableHash] public Vector2 Point1;
	[Editable][Serialize(InheritMember = true)][PortableHash] public Vector2 Point2;
#endregion

/// <summary>
/// Degenerate line with both points at the origin. It is both vertical and horizontal and has no
/// defined slope.
/// </summary>
public static readonly Line Zero = new(Vector2.Zero, Vector2.Zero);

#region Derived Values
	/// <summary>
	/// These are exact float comparisons. A vertical line has ImplB equal to zero.
	/// </summary>
	public readonly bool IsVertical { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Point1.X == Point2.X; }
	public readonly bool IsHorizontal { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Point1.Y == Point2.Y; }
	// Explicit form
	public readonly float ExplM { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => ImplA / -ImplB; }
	/// <summary>
	/// Slope and intercept of y = ExplM*x + ExplB, found by rearranging Ax + By + C = 0. Example:
	/// Point1 (0,1) and Point2 (2,5) give A = -4, B = 2, C = -2, so ExplM = -4/-2 = 2 and ExplB =
	/// -2/-2 = 1, i.e. y = 2x + 1. When B is zero (a vertical line), float division yields infinity
	/// or NaN.
	/// </summary>
	public readonly float ExplB { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => ImplC / -ImplB; }
	// Implicit form
	public readonly float ImplA { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Point1.Y - Point2.Y; }
	public readonly float ImplB { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Point2.X - Point1.X; }
	/// <summary>
	/// With A = y1 - y2 and B = x2 - x1, this C makes Ax + By + C evaluate to zero at both defining
	/// points, so the equation passes through them.
	/// </summary>
	public readonly float ImplC { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Point1.X * Point2.Y - Point2.X * Point1.Y; }
#endregion

#region Constructors
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Line(in Vector2 point1, in Vector2 point2)
	{
		this.Point1 = point1;
		this.Point2 = point2;
	}
#endregion

#region Deconstruction
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly void Deconstruct(out Vector2 point1, out Vector2 point2)
	{
		point1 = this.Point1;
		point2 = this.Point2;
	}
	/// <summary>
	/// Lets a (Vector2, Vector2) tuple and a Line convert into each other, keeping point order.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator (Vector2 point1, Vector2 point2) (in Line line)
	{
		return (line.Point1, line.Point2);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Line (in (Vector2 point1, Vector2 point2) tuple)
	{
		return new Line(tuple.point1, tuple.point2);
	}
#endregion

#region Equality
	/// <summary>
	/// Returns false for null and for any object that is not a Line.
	/// </summary>
	public override readonly bool Equals(object? obj)
	{
		if (obj is Line line)
			return Equals(line);
		return false;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Equals(in Line line)
	{
		// Compares the stored points in order, so the same geometric line defined by different or
		// swapped points is not equal.
		return Point1.Equals(line.Point1) && Point2.Equals(line.Point2);
	}
	bool IEquatable<Line>.Equals(Line other)
	{
		return Equals(other);
	}
#endregion

#region Comparison
	readonly int IComparable.CompareTo(object? obj)
	{
		// Unboxing to a struct throws NullReferenceException for null and InvalidCastException for
		// a non-Line, rather than returning a sign.
		var line = (Line)obj!;
		return CompareTo(line);
	}
	public readonly int CompareTo(in Line line)
	{
		// Lexicographic order: Point1 decides and Point2 only breaks ties. The order follows the
		// stored points, not geometry, and gives FindIntersection and DistanceTo a fixed order for
		// a pair of lines.
		var t = Point1.CompareTo(line.Point1);
		if (t != 0) return t;

		return Point2.CompareTo(line.Point2);
	}
	int IComparable<Line>.CompareTo(Line other)
	{
		return CompareTo(other);
	}
#endregion

#region HashCode
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override readonly int GetHashCode()
	{
		// Combines the two point hashes in order with the 17/23 multiply-add pattern, using the
		// same members as Equals so equal lines hash alike.
		int hash = 17;
		hash = hash * 23 + Point1.GetHashCode();
		hash = hash * 23 + Point2.GetHashCode();
		return hash;
	}
#endregion

#region Transformation
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Line RotateAround(in Vector2 point, float radians)
	{
		// Sine and cosine are computed once and shared by both points. The overloads that take
		// them let callers reuse one pair across many shapes; note the point helpers take cos
		// before sin.
		Mathx.SinCos(radians, out var sin, out var cos);

		var p1 = Point1.RotateAround(point, cos, sin);
		var p2 = Point2.RotateAround(point, cos, sin);

		return new Line(p1, p2);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Line RotateAround(in Vector2 point, float cosRot, float sinRot)
	{
		var p1 = Point1.RotateAround(point, cosRot, sinRot);
		var p2 = Point2.RotateAround(point, cosRot, sinRot);

		return new Line(p1, p2);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Line RotateAroundOrigin(float radians)
	{
		Mathx.SinCos(radians, out var sin, out var cos);

		var p1 = Point1.RotateAroundOrigin(cos, sin);
		var p2 = Point2.RotateAroundOrigin(cos, sin);

		return new Line(p1, p2);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Line RotateAroundOrigin(float cosRot, float sinRot)
	{
		var p1 = Point1.RotateAroundOrigin(cosRot, sinRot);
		var p2 = Point2.RotateAroundOrigin(cosRot, sinRot);

		return new Line(p1, p2);
	}
#endregion

#region Position
	/// <summary>
	/// Evaluates y = (A/-B)x + C/-B. Example with y = 2x + 1: x = 3 gives 2*3 + 1 = 7. For a
	/// vertical line B is zero, so the result is infinite or NaN.
	/// </summary>
	public readonly float SolveY(float x)
	{
		float A = ImplA;
		float B = ImplB;
		float C = ImplC;
		return A / -B * x + C / -B;
	}
	/// <summary>
	/// Solves the same equation for x: x = (B/-A)y + C/-A. With A = -4, B = 2, C = -2, y = 7 gives
	/// 0.5*7 - 0.5 = 3. A horizontal line has A equal to zero, giving infinity or NaN.
	/// </summary>
	public readonly float SolveX(float y)
	{
		float A = ImplA;
		float B = ImplB;
		float C = ImplC;
		return B / -A * y + C / -A;
	}
#endregion

#region Collision
#region Contains
	public readonly bool Contains(in IShape s)
	{
		return GeometryHelpers.Contains(this, s);
	}
	bool IShapeMethods<I2DShape>.Contains(in I2DShape s)
	{
		return GeometryHelpers.Contains(this, s);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Vector2 point)
	{
		// Exact zero test with no tolerance, so a point computed by float math to lie near the
		// line may fail it.
		return DistanceSquaredTo(point) == 0;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Segment segment)
	{
		// A segment, ray or line lies on this line when both of its defining points do, since the
		// straight shape through two points on the line stays on it.
		return DistanceSquaredTo(segment.Point1) == 0 && DistanceSquaredTo(segment.Point2) == 0;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Ray ray)
	{
		return DistanceSquaredTo(ray.Point1) == 0 && DistanceSquaredTo(ray.Point2) == 0;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Line line)
	{
		return DistanceSquaredTo(line.Point1) == 0 && DistanceSquaredTo(line.Point2) == 0;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Circle circle)
	{
		// An infinite line has no area, so only a zero-radius circle, which is a single point, can
		// lie within it.
		return circle.Radius == 0 && Contains(circle.Center);
	}
	public readonly bool Contains(in Rect rect)
	{
		// A rectangle with area cannot lie on a line. A horizontal line holds a zero-height rect
		// at its Y, and a vertical line holds a zero-width rect at its X. Any other line can hold
		// only a zero-size rect whose location is on the line.
		if (IsHorizontal)
		{
			return rect.Height == 0 && rect.Y == Point1.Y;
		}
		else if (IsVertical)
		{
			return rect.Width == 0 && rect.X == Point1.X;
		}
		else if (rect.Width == 0 && rect.Height == 0)
		{
			return Contains(rect.Location);
		}

		return false;
	}
	public readonly bool Contains(in RotRect rr)
	{
		// Rotating the line by the negative rotation about rr.Location moves it into the
		// rectangle's unrotated frame, so the axis-aligned Rect test applies. With zero rotation
		// the trig is skipped.
		if (rr.Rotation == Direction.Zero)
			return Contains(rr.Rect);

		return RotateAround(rr.Location, -(float)rr.Rotation).Contains(rr.Rect);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Sector sector)
	{
		return sector.Circle.Radius == 0 && Contains(sector.Circle.Center);
	}
#endregion
	/// <summary>
	/// A line is unbounded, so among the concrete shapes only another line can contain it. Every
	/// other ContainedBy overload below returns false.
	/// </summary>
	readonly bool IShapeMethods<IShape>.ContainedBy(in IShape s)
	{
		return GeometryHelpers.ContainedBy(this, s);
	}
	bool IShapeMethods<I2DShape>.ContainedBy(in I2DShape s)
	{
		return GeometryHelpers.ContainedBy(this, s);
	}
	readonly bool IShapeMethods<Circle>.ContainedBy(in Circle circle)
	{
		return false;
	}
	readonly bool IShapeMethods<Line>.ContainedBy(in Line line)
	{
		// For lines with distinct points, holding both of the other line's points means both
		// describe the same line, so the same test answers both directions.
		return Contains(line);
	}
	readonly bool IShapeMethods<Ray>.ContainedBy(in Ray ray)
	{
		return false;
	}
	readonly bool IShapeMethods<Rect>.ContainedBy(in Rect rect)
	{
		return false;
	}
	readonly bool IShapeMethods<RotRect>.ContainedBy(in RotRect rr)
	{
		return false;
	}
	readonly bool IShapeMethods<Sector>.ContainedBy(in Sector sector)
	{
		return false;
	}
	readonly bool IShapeMethods<Segment>.ContainedBy(in Segment segment)
	{
		return false;
	}
	readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 point)
	{
		return false;
	}
#region IntersectsWith
	public readonly bool IntersectsWith(in IShape s)
	{
		return GeometryHelpers.IntersectsWith(this, s);
	}
	bool IShapeMethods<I2DShape>.IntersectsWith(in I2DShape s)
	{
		return GeometryHelpers.IntersectsWith(this, s);
	}
	public readonly bool IntersectsWith(in Segment segment, bool excludeTheirPoint1 = false, bool excludeTheirPoint2 = false)
	{
		// The helper's t is kept between 0 and 1 so the hit falls inside the segment. The flags go
		// to the comparison helpers and decide whether the segment's own endpoints count. The
		// segment's points are passed first.
		return GeometryHelpers.TryGetLineIntersectionT(segment.Point1, segment.Point2, this.Point1, this.Point2, out var t)
			&& GeometryHelpers.GreaterThan(t, 0, excludeTheirPoint1) && GeometryHelpers.LessThan(t, 1, excludeTheirPoint2);
	}
	readonly bool IShapeMethods<Segment>.IntersectsWith(in Segment segment)
	{
		return IntersectsWith(segment, false, false);
	}
	public readonly bool IntersectsWith(in Ray ray, bool excludeTheirPoint1 = false)
	{
		// Like the segment case, but only the lower bound on t is checked, because the ray has no
		// end past Point2.
		return GeometryHelpers.TryGetLineIntersectionT(ray.Point1, ray.Point2, this.Point1, this.Point2, out var t)
			&& GeometryHelpers.GreaterThan(t, 0, excludeTheirPoint1);
	}
	readonly bool IShapeMethods<Ray>.IntersectsWith(in Ray ray)
	{
		return IntersectsWith(ray, false);
	}
	public readonly bool IntersectsWith(in Line line)
	{
		return GeometryHelpers.LinesIntersect(
			line.Point1, line.Point2,
			this.Point1, this.Point2);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IntersectsWith(in Circle circle)
	{
		return circle.IntersectsWith(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IntersectsWith(in Sector sector)
	{
		return sector.IntersectsWith(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IntersectsWith(in Rect rect)
	{
		return rect.IntersectsWith(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IntersectsWith(in RotRect rr)
	{
		return rr.IntersectsWith(this);
	}
	readonly bool IShapeMethods<Vector2>.IntersectsWith(in Vector2 point)
	{
		return Contains(point);
	}
#endregion
#region Parallel/Coincide
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsParallelTo(in Segment seg)
	{
		return IsParallelTo(seg.Line);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsParallelTo(in Ray ray)
	{
		return IsParallelTo(ray.Line);
	}
	public readonly bool IsParallelTo(in Line line)
	{
		// Lines that do not intersect are treated as parallel.
		return !IntersectsWith(line);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool CoincidesWith(in Segment segment)
	{
		return CoincidesWith(segment.Line);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool CoincidesWith(in Ray ray)
	{
		return CoincidesWith(ray.Line);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool CoincidesWith(in Line line)
	{
		// Parallel lines either never meet or are the same line. Checking that one point of the
		// other line lies on this one tells the two cases apart.
		return IsParallelTo(line) && DistanceSquaredTo(line.Point1) == 0;
	}
#endregion
#region FindIntersection
	public readonly IShape? FindIntersection(in IShape s)
	{
		return GeometryHelpers.FindIntersection(this, s);
	}
	IShape? IShapeMethods<I2DShape>.FindIntersection(in I2DShape s)
	{
		return GeometryHelpers.FindIntersection(this, s);
	}
	readonly IShape? IShapeMethods<Segment>.FindIntersection(in Segment s)
	{
		return FindIntersection(s, false, false);
	}
	readonly IShape? IShapeMethods<Ray>.FindIntersection(in Ray s)
	{
		return FindIntersection(s, false);
	}
	public readonly Vector2? FindIntersection(in Line line)
	{
		// Both lines are passed to the static overload in CompareTo order. As a result,
		// a.FindIntersection(b) and b.FindIntersection(a) make the identical call and get the same
		// float result.
		int c1 = CompareTo(line);
		if (c1 <= 0)
		{
			return FindIntersection(this, line);
		}
		return FindIntersection(line, this);
	}
	readonly IShape? IShapeMethods<Line>.FindIntersection(in Line s)
	{
		return FindIntersection(s);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Segment? FindIntersection(in Circle circle)
	{
		return circle.FindIntersection(this);
	}
	readonly IShape? IShapeMethods<Circle>.FindIntersection(in Circle s)
	{
		return FindIntersection(s);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Segment? FindIntersection(in Rect rect)
	{
		return rect.FindIntersection(this);
	}
	readonly IShape? IShapeMethods<Rect>.FindIntersection(in Rect s)
	{
		return FindIntersection(s);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Segment? FindIntersection(in RotRect rr)
	{
		return rr.FindIntersection(this);
	}
	readonly IShape? IShapeMethods<RotRect>.FindIntersection(in RotRect s)
	{
		return FindIntersection(s);
	}
	readonly IShape? IShapeMethods<Vector2>.FindIntersection(in Vector2 point)
	{
		// A point meets the line only if it lies on it, and the hit is the point itself.
		return Contains(point) ? point : null;
	}
#endregion
#region DistanceTo/Squared
	public readonly float DistanceTo(in IShape s)
	{
		return GeometryHelpers.DistanceTo(this, s);
	}
	float IShapeMethods<I2DShape>.DistanceTo(in I2DShape s)
	{
		return GeometryHelpers.DistanceTo(this, s);
	}
	public readonly float DistanceSquaredTo(in IShape s)
	{
		return GeometryHelpers.DistanceSquaredTo(this, s);
	}
	float IShapeMethods<I2DShape>.DistanceSquaredTo(in I2DShape s)
	{
		return GeometryHelpers.DistanceSquaredTo(this, s);
	}
	public readonly float DistanceTo(in Ray ray) {
		// If the ray misses, its start point is its nearest point to the line. A parallel ray is
		// equally far everywhere, and a ray pointing away only gets farther.
		return !IntersectsWith(ray) ? DistanceTo(ray.Point1) : 0;
	}
	public readonly float DistanceSquaredTo(in Ray ray) {
		return !IntersectsWith(ray) ? DistanceSquaredTo(ray.Point1) : 0;
	}
	public readonly float DistanceTo(in Line line) {
		// Lines that miss are parallel, so the distance from one line to any point of the other is
		// the answer. CompareTo order picks which line does the measuring, so the result is
		// identical whichever line the call is made on.
		if (IntersectsWith(line))
			return 0;
		int c2 = CompareTo(line);
		if (c2 <= 0)
		{
			return DistanceTo(line.Point1);
		}
		return line.DistanceTo(Point1);
	}
	/// <summary>
	/// Same ordering as DistanceTo(Line), returning the squared distance.
	/// </summary>
	public readonly float DistanceSquaredTo(in Line line)
	{
		if (IntersectsWith(line))
			return 0;
		int c2 = CompareTo(line);
		if (c2 <= 0)
		{
			return DistanceSquaredTo(line.Point1);
		}
		return line.DistanceSquaredTo(Point1);

	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceTo(in Circle circle)
	{
		// Delegates to the circle with this line as the argument; the sector, rect and
		// rotated-rect overloads below do the same with their shape.
		return circle.DistanceTo(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceSquaredTo(in Circle circle)
	{
		return circle.DistanceSquaredTo(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceTo(in Sector sector)
	{
		return sector.DistanceTo(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceSquaredTo(in Sector sector)
	{
		return sector.DistanceSquaredTo(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceTo(in Rect rect)
	{
		return rect.DistanceTo(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceSquaredTo(in Rect rect)
	{
		return rect.DistanceSquaredTo(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceTo(in RotRect rr)
	{
		return rr.DistanceTo(this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceSquaredTo(in RotRect rr)
	{
		return rr.DistanceSquaredTo(this);
	}
#endregion
	readonly IShape? IShapeMethods<Sector>.FindIntersection(in Sector s)
	{
		throw new NotSupportedException();
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsLeftOf(float x)
	{
		// Only a vertical line can lie wholly to one side of an x value; any other line crosses
		// every x, so this returns false for it. IsAbove and IsBelow apply the same reasoning to
		// horizontal lines.
		return IsVertical && Point1.X < x;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsRightOf(float x)
	{
		return IsVertical && Point1.X > x;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsAbove(float y)
	{
		// Above means a smaller Y here, the opposite of IsBelow.
		return IsHorizontal && Point1.Y < y;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsBelow(float y)
	{
		return IsHorizontal && Point1.Y > y;
	}
#endregion
#region ToString
	public override readonly string ToString()
	{
		// Doubled braces emit literal braces, giving {Point1=..., Point2=...}. The overloads below
		// pass the format and provider on to each point.
		return $"{{Point1={Point1}, Point2={Point2}}}";
	}
	public readonly string ToString(string format)
	{
		return $"{{Point1={Point1.ToString(format)}, Point2={Point2.ToString(format)}}}";
	}
	public readonly string ToString(IFormatProvider provider)
	{
		return $"{{Point1={Point1.ToString(provider)}, Point2={Point2.ToString(provider)}}}";
	}
	public readonly string ToString(string format, IFormatProvider provider)
	{
		return $"{{Point1={Point1.ToString(format, provider)}, Point2={Point2.ToString(format, provider)}}}";
	}
#endregion
}

}
