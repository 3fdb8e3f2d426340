using System;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry
{

public partial struct Line : IShapeMethods<Circle>, IShapeMethods<Line>, IShapeMethods<Ray>, IShapeMethods<Rect>, IShapeMethods<RotRect>, IShapeMethods<Sector>, IShapeMethods<Segment>, IShapeMethods<Vector2>
{
#region Closest point
	/// <summary>
	/// The foot of the perpendicular from point. A line whose points coincide gives Point1.
	/// </summary>
	public readonly Vector2 FindClosestPoint(in Vector2 point)
	{
		float dx = Point2.X - Point1.X, dy = Point2.Y - Point1.Y;
		float lengthSquared = dx * dx + dy * dy;
		if (lengthSquared == 0) return Point1;
		float t = ((point.X - Point1.X) * dx + (point.Y - Point1.Y) * dy) / lengthSquared;
		return new Vector2(Point1.X + dx * t, Point1.Y + dy * t);
	}
#endregion

#region DistanceTo/Squared
	/// <summary>
	/// Uses the implicit form: |A·x + B·y + C| / √(A² + B²), which is exactly zero for a point that
	/// satisfies the line's equation. A line whose points coincide measures from Point1.
	/// </summary>
	public readonly float DistanceTo(in Vector2 point)
	{
		return MathF.Sqrt(DistanceSquaredTo(point));
	}
	public readonly float DistanceSquaredTo(in Vector2 point)
	{
		float A = ImplA;
		float B = ImplB;
		float norm = A * A + B * B;
		if (norm == 0) return Point1.DistanceSquaredTo(point);
		float d = A * point.X + B * point.Y + ImplC;
		return d * d / norm;
	}
	public readonly float DistanceTo(in Segment segment)
	{
		return MathF.Sqrt(DistanceSquaredTo(segment));
	}
	public readonly float DistanceSquaredTo(in Segment segment)
	{
		// A segment that does not cross the line lies on one side of it (or along it), so its
		// nearer endpoint is its nearest point.
		if (IntersectsWith(segment)) return 0;
		return MathF.Min(DistanceSquaredTo(segment.Point1), DistanceSquaredTo(segment.Point2));
	}
#endregion

#region FindIntersection
	/// <summary>
	/// The point where the line crosses the segment, or null. The flags exclude the segment's
	/// endpoints, as in IntersectsWith.
	/// </summary>
	public readonly Vector2? FindIntersection(in Segment segment, bool excludeTheirPoint1 = false, bool excludeTheirPoint2 = false)
	{
		if (GeometryHelpers.TryGetLineIntersectionT(segment.Point1, segment.Point2, this.Point1, this.Point2, out var t)
			&& GeometryHelpers.GreaterThan(t, 0, excludeTheirPoint1) && GeometryHelpers.LessThan(t, 1, excludeTheirPoint2))
			return new Vector2(segment.Point1.X + (segment.Point2.X - segment.Point1.X) * t, segment.Point1.Y + (segment.Point2.Y - segment.Point1.Y) * t);
		return null;
	}
	public readonly Vector2? FindIntersection(in Ray ray, bool excludeTheirPoint1 = false)
	{
		if (GeometryHelpers.TryGetLineIntersectionT(ray.Point1, ray.Point2, this.Point1, this.Point2, out var t)
			&& GeometryHelpers.GreaterThan(t, 0, excludeTheirPoint1))
			return GeometryHelpers.PointAt(ray, t);
		return null;
	}
	/// <summary>
	/// The single crossing point of two lines, built from line1; null when they are parallel or
	/// coincide.
	/// </summary>
	public static Vector2? FindIntersection(in Line line1, in Line line2)
	{
		if (GeometryHelpers.TryGetLineIntersectionT(line1.Point1, line1.Point2, line2.Point1, line2.Point2, out var t))
			return new Vector2(line1.Point1.X + (line1.Point2.X - line1.Point1.X) * t, line1.Point1.Y + (line1.Point2.Y - line1.Point1.Y) * t);
		return null;
	}
#endregion
}

}
