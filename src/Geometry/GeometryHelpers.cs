using System;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;

/// <summary>
/// Double dispatch for the shape queries taking a general <see cref="IShape"/>: the runtime type
/// of the other shape picks the concrete <see cref="IShapeMethods{T}"/> implementation of the
/// calling shape. Also holds the line intersection math the shapes share.
/// </summary>
public static class GeometryHelpers
{
    #region Dispatch

    public static bool Contains<T>(in T self, in IShape s) where T : IShape
    {
        // A point answers through the other shape, which has the typed methods for points.
        if (self is Vector2 p)
            return Point(s).ContainedBy(in p);
        IShape me = self;
        return s switch
        {
            Vector2 v => ((IShapeMethods<Vector2>)me).Contains(in v),
            Circle c => ((IShapeMethods<Circle>)me).Contains(in c),
            Line l => ((IShapeMethods<Line>)me).Contains(in l),
            Ray r => ((IShapeMethods<Ray>)me).Contains(in r),
            Rect rect => ((IShapeMethods<Rect>)me).Contains(in rect),
            RotRect rr => ((IShapeMethods<RotRect>)me).Contains(in rr),
            Sector sec => ((IShapeMethods<Sector>)me).Contains(in sec),
            Segment seg => ((IShapeMethods<Segment>)me).Contains(in seg),
            _ => throw Unsupported(s),
        };
    }

    public static bool ContainedBy<T>(in T self, in IShape s) where T : IShape
    {
        if (self is Vector2 p)
            return Point(s).Contains(in p);
        IShape me = self;
        return s switch
        {
            Vector2 v => ((IShapeMethods<Vector2>)me).ContainedBy(in v),
            Circle c => ((IShapeMethods<Circle>)me).ContainedBy(in c),
            Line l => ((IShapeMethods<Line>)me).ContainedBy(in l),
            Ray r => ((IShapeMethods<Ray>)me).ContainedBy(in r),
            Rect rect => ((IShapeMethods<Rect>)me).ContainedBy(in rect),
            RotRect rr => ((IShapeMethods<RotRect>)me).ContainedBy(in rr),
            Sector sec => ((IShapeMethods<Sector>)me).ContainedBy(in sec),
            Segment seg => ((IShapeMethods<Segment>)me).ContainedBy(in seg),
            _ => throw Unsupported(s),
        };
    }

    public static bool IntersectsWith<T>(in T self, in IShape s) where T : IShape
    {
        if (self is Vector2 p)
            return Point(s).IntersectsWith(in p);
        IShape me = self;
        return s switch
        {
            Vector2 v => ((IShapeMethods<Vector2>)me).IntersectsWith(in v),
            Circle c => ((IShapeMethods<Circle>)me).IntersectsWith(in c),
            Line l => ((IShapeMethods<Line>)me).IntersectsWith(in l),
            Ray r => ((IShapeMethods<Ray>)me).IntersectsWith(in r),
            Rect rect => ((IShapeMethods<Rect>)me).IntersectsWith(in rect),
            RotRect rr => ((IShapeMethods<RotRect>)me).IntersectsWith(in rr),
            Sector sec => ((IShapeMethods<Sector>)me).IntersectsWith(in sec),
            Segment seg => ((IShapeMethods<Segment>)me).IntersectsWith(in seg),
            _ => throw Unsupported(s),
        };
    }

    public static IShape? FindIntersection<T>(in T self, in IShape s) where T : IShape
    {
        if (self is Vector2 p)
            return Point(s).FindIntersection(in p);
        IShape me = self;
        return s switch
        {
            Vector2 v => ((IShapeMethods<Vector2>)me).FindIntersection(in v),
            Circle c => ((IShapeMethods<Circle>)me).FindIntersection(in c),
            Line l => ((IShapeMethods<Line>)me).FindIntersection(in l),
            Ray r => ((IShapeMethods<Ray>)me).FindIntersection(in r),
            Rect rect => ((IShapeMethods<Rect>)me).FindIntersection(in rect),
            RotRect rr => ((IShapeMethods<RotRect>)me).FindIntersection(in rr),
            Sector sec => ((IShapeMethods<Sector>)me).FindIntersection(in sec),
            Segment seg => ((IShapeMethods<Segment>)me).FindIntersection(in seg),
            _ => throw Unsupported(s),
        };
    }

    public static float DistanceTo<T>(in T self, in IShape s) where T : IShape
    {
        if (self is Vector2 p)
            return Point(s).DistanceTo(in p);
        IShape me = self;
        return s switch
        {
            Vector2 v => ((IShapeMethods<Vector2>)me).DistanceTo(in v),
            Circle c => ((IShapeMethods<Circle>)me).DistanceTo(in c),
            Line l => ((IShapeMethods<Line>)me).DistanceTo(in l),
            Ray r => ((IShapeMethods<Ray>)me).DistanceTo(in r),
            Rect rect => ((IShapeMethods<Rect>)me).DistanceTo(in rect),
            RotRect rr => ((IShapeMethods<RotRect>)me).DistanceTo(in rr),
            Sector sec => ((IShapeMethods<Sector>)me).DistanceTo(in sec),
            Segment seg => ((IShapeMethods<Segment>)me).DistanceTo(in seg),
            _ => throw Unsupported(s),
        };
    }

    public static float DistanceSquaredTo<T>(in T self, in IShape s) where T : IShape
    {
        if (self is Vector2 p)
            return Point(s).DistanceSquaredTo(in p);
        IShape me = self;
        return s switch
        {
            Vector2 v => ((IShapeMethods<Vector2>)me).DistanceSquaredTo(in v),
            Circle c => ((IShapeMethods<Circle>)me).DistanceSquaredTo(in c),
            Line l => ((IShapeMethods<Line>)me).DistanceSquaredTo(in l),
            Ray r => ((IShapeMethods<Ray>)me).DistanceSquaredTo(in r),
            Rect rect => ((IShapeMethods<Rect>)me).DistanceSquaredTo(in rect),
            RotRect rr => ((IShapeMethods<RotRect>)me).DistanceSquaredTo(in rr),
            Sector sec => ((IShapeMethods<Sector>)me).DistanceSquaredTo(in sec),
            Segment seg => ((IShapeMethods<Segment>)me).DistanceSquaredTo(in seg),
            _ => throw Unsupported(s),
        };
    }

    /// <summary>
    /// The other shape's point methods. Every concrete shape implements them.
    /// </summary>
    private static IShapeMethods<Vector2> Point(IShape s) =>
        s as IShapeMethods<Vector2> ?? throw Unsupported(s);

    private static Exception Unsupported(IShape s) =>
        s is null ? new ArgumentNullException(nameof(s)) : new NotSupportedException($"Shape type {s.GetType()} is not supported.");

    #endregion

    #region Line Math

    /// <summary>
    /// Finds where the infinite line through a1 and a2 crosses the one through b1 and b2, as t
    /// along a1→a2 (0 at a1, 1 at a2). Returns false when the lines are parallel or coincide.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryGetLineIntersectionT(in Vector2 a1, in Vector2 a2, in Vector2 b1, in Vector2 b2, out float t) =>
        TryGetLineIntersectionT(in a1, in a2, in b1, in b2, out t, out _);

    /// <summary>
    /// As the other overload, with u the matching parameter along b1→b2. Solves a1 + t·r = b1 + u·q
    /// with r = a2 − a1 and q = b2 − b1, using cross products: t = (w×q)/(r×q), u = (w×r)/(r×q),
    /// w = b1 − a1.
    /// </summary>
    public static bool TryGetLineIntersectionT(in Vector2 a1, in Vector2 a2, in Vector2 b1, in Vector2 b2, out float t, out float u)
    {
        float rx = a2.X - a1.X, ry = a2.Y - a1.Y;
        float qx = b2.X - b1.X, qy = b2.Y - b1.Y;
        float denominator = rx * qy - ry * qx;
        if (denominator == 0f)
        {
            t = 0f;
            u = 0f;
            return false;
        }
        float wx = b1.X - a1.X, wy = b1.Y - a1.Y;
        t = (wx * qy - wy * qx) / denominator;
        u = (wx * ry - wy * rx) / denominator;
        return true;
    }

    /// <summary>
    /// True when the infinite lines cross at exactly one point, so parallel and coinciding lines
    /// give false.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool LinesIntersect(in Vector2 a1, in Vector2 a2, in Vector2 b1, in Vector2 b2) =>
        (a2.X - a1.X) * (b2.Y - b1.Y) - (a2.Y - a1.Y) * (b2.X - b1.X) != 0f;

    /// <summary>
    /// The point at parameter t along the ray: Point1 at 0, Point2 at 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 PointAt(in Ray ray, float t) =>
        new Vector2(ray.Point1.X + (ray.Point2.X - ray.Point1.X) * t, ray.Point1.Y + (ray.Point2.Y - ray.Point1.Y) * t);

    // An exclusive bound turns the test strict, so a value exactly on the bound fails.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool GreaterThan(float value, float bound, bool exclusive) =>
        exclusive ? value > bound : value >= bound;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool LessThan(float value, float bound, bool exclusive) =>
        exclusive ? value < bound : value <= bound;

    #endregion
}
