using System;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;

public partial struct Segment : IShapeMethods<Circle>, IShapeMethods<Line>, IShapeMethods<Ray>, IShapeMethods<Rect>, IShapeMethods<RotRect>, IShapeMethods<Sector>, IShapeMethods<Segment>, IShapeMethods<Vector2>
{
    #region Measurements
    /// <summary>
    /// The midpoint of the two endpoints.
    /// </summary>
    public readonly Vector2 Center
    {
        #region Getter
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new((Point1.X + Point2.X) / 2f, (Point1.Y + Point2.Y) / 2f);
        #endregion
    }
    #endregion

    #region Closest point
    /// <summary>
    /// The point of the segment nearest to point: the projection onto the line, clamped to the
    /// endpoints. A zero-length segment gives Point1.
    /// </summary>
    public readonly Vector2 FindClosestPoint(in Vector2 point)
    {
        float dx = Point2.X - Point1.X, dy = Point2.Y - Point1.Y;
        float lengthSquared = dx * dx + dy * dy;
        if (lengthSquared == 0f) return Point1;
        float t = ((point.X - Point1.X) * dx + (point.Y - Point1.Y) * dy) / lengthSquared;
        t = Mathx.Clamp(t, 0f, 1f);
        return new(Point1.X + dx * t, Point1.Y + dy * t);
    }
    #endregion

    #region Intersection
    /// <summary>
    /// The crossing point of segments a and b, or null when they miss or are parallel. Each flag
    /// excludes the matching endpoint (a's Point1, a's Point2, b's Point1, b's Point2), so a touch
    /// exactly there does not count. The point is built from a, the first segment.
    /// </summary>
    public static Vector2? Intersect(in Segment a, in Segment b,
                                     bool excludeA1, bool excludeA2,
                                     bool excludeB1, bool excludeB2)
    {
        if (GeometryHelpers.TryGetLineIntersectionT(in a.Point1, in a.Point2, in b.Point1, in b.Point2, out float t, out float u)
            && GeometryHelpers.GreaterThan(t, 0f, excludeA1)
            && GeometryHelpers.LessThan(   t, 1f, excludeA2)
            && GeometryHelpers.GreaterThan(u, 0f, excludeB1)
            && GeometryHelpers.LessThan(   u, 1f, excludeB2))
            return new Vector2(a.Point1.X + (a.Point2.X - a.Point1.X) * t, a.Point1.Y + (a.Point2.Y - a.Point1.Y) * t);
        return null;
    }
    #endregion

    #region Distance
    /// <summary>
    /// Zero when the segments cross. Otherwise the nearest pair of points includes an endpoint of
    /// one of them, so the smallest of the four endpoint-to-segment distances is the answer.
    /// </summary>
    public static float Distance(in Segment a, in Segment b)
        => MathF.Sqrt(DistanceSquared(in a, in b));

    public static float DistanceSquared(in Segment a, in Segment b)
    {
        if (a.IntersectsWith(in b)) return 0f;
        return MathF.Min(
            MathF.Min(a.DistanceSquaredTo(in b.Point1), a.DistanceSquaredTo(in b.Point2)),
            MathF.Min(b.DistanceSquaredTo(in a.Point1), b.DistanceSquaredTo(in a.Point2)));
    }

    /// <summary>
    /// Zero when they cross. Otherwise the nearest points involve one of the segment's endpoints or
    /// the ray's origin.
    /// </summary>
    public readonly float DistanceTo(in Ray ray)
        => MathF.Sqrt(DistanceSquaredTo(in ray));

    public readonly float DistanceSquaredTo(in Ray ray)
    {
        if (ray.IntersectsWith(in this)) return 0f;
        return MathF.Min(
            MathF.Min(ray.DistanceSquaredTo(in Point1), ray.DistanceSquaredTo(in Point2)),
            DistanceSquaredTo(in ray.Point1));
    }
    #endregion

    #region ContainedBy
    /// <summary>
    /// Only a segment shrunk onto that very point fits inside a point.
    /// </summary>
    readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 point)
        => Point1.Equals(in point) && Point2.Equals(in point);
    #endregion
}
