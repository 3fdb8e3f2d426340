using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;

public partial struct Ray
{
    /// <summary>
    /// The point of the ray nearest to <paramref name="point"/>: the projection onto the ray's
    /// line, but never behind the origin. A ray whose two points coincide gives its origin.
    /// </summary>
    /// <param name="point">The point to measure from.</param>
    public readonly Vector2 FindClosestPoint(in Vector2 point)
    {
        float dx = Point2.X - Point1.X, dy = Point2.Y - Point1.Y;
        float lengthSquared = dx * dx + dy * dy;
        if (lengthSquared == 0f)
            return Point1;
        float t = ((point.X - Point1.X) * dx + (point.Y - Point1.Y) * dy) / lengthSquared;
        if (t <= 0f)
            return Point1;
        return GeometryHelpers.PointAt(in this, t);
    }

    /// <summary>
    /// Finds where this ray crosses a segment, with the same parameters and flag order as
    /// <see cref="IntersectsWith(in Segment, bool, bool, bool)"/>.
    /// </summary>
    /// <returns>The crossing point, taken on the segment, or <c>null</c> if they miss or are parallel.</returns>
    public readonly Vector2? FindIntersection(in Segment seg, bool excludeOurPoint1 = false, bool excludeTheirPoint1 = false, bool excludeTheirPoint2 = false)
    {
        // t runs along the segment and u along this ray, as in IntersectsWith.
        if (GeometryHelpers.TryGetLineIntersectionT(seg.Point1, seg.Point2, Point1, Point2, out float t, out float u)
            && GeometryHelpers.GreaterThan(t, 0f, excludeTheirPoint1)
            && GeometryHelpers.LessThan(t, 1f, excludeTheirPoint2)
            && GeometryHelpers.GreaterThan(u, 0f, excludeOurPoint1))
            return new Vector2(seg.Point1.X + (seg.Point2.X - seg.Point1.X) * t, seg.Point1.Y + (seg.Point2.Y - seg.Point1.Y) * t);
        return null;
    }
}
