using System.Runtime.CompilerServices;

using Ixmeno.Developer.Editing;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;

namespace Ixmeno.Geometry;

/// <summary>
/// Represents a ray starting at point1 that extends to infinity going through point2.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
public partial struct Ray : I2DShape, IShape, IShapeMethods<IShape>, IShapeMethods<I2DShape>, IShapeMethods<Circle>, IShapeMethods<Line>, IShapeMethods<Ray>, IShapeMethods<Rect>, IShapeMethods<RotRect>, IShapeMethods<Sector>, IShapeMethods<Segment>, IShapeMethods<Vector2>, IShapeCardinalMethods, IEquatable<Ray>, IComparable, IComparable<Ray>, IFormattable
{
    /// <summary>
    /// The origin of the ray.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash]
    [Editable]
    public Vector2 Point1;

    /// <summary>
    /// Another (arbitrary) point that this ray passes through.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash]
    [Editable]
    public Vector2 Point2;

    /// <summary>
    /// The direction of travel for the ray from point1 to point 2.
    /// </summary>
    public readonly Direction Direction
    {
        // With Point1 equal to Point2 the direction is whatever DirectionTo returns for a zero
        // vector, as with Zero.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Point1.DirectionTo(Point2);
    }

    /// <summary>
    /// The line that passes through the two points of the ray.
    /// </summary>
    public readonly Line Line
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new(Point1, Point2);
    }

    /// <summary>
    /// Returns if the two points of the ray form a vertical line.
    /// </summary>
    public readonly bool IsVertical
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Point1.X == Point2.X;
    }

    /// <summary>
    /// Returns if the two points of the ray form a horizontal line.
    /// </summary>
    public readonly bool IsHorizontal
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Point1.Y == Point2.Y;
    }

    /// <summary>
    /// A zero-length ray at the zero point.
    /// </summary>
    public static readonly Ray Zero = new(Vector2.Zero, Vector2.Zero);

    #region Constructor

    /// <summary>
    /// Initializes a ray that starts at a specific point, and propagates out toward a second point.
    /// </summary>
    /// <param name="point1">The ray's start point.</param>
    /// <param name="point2">The point that, together with <paramref name="point1"/>, defines the ray's direction.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Ray(in Vector2 point1, in Vector2 point2)
    {
        Point1 = point1;
        Point2 = point2;
    }

    #endregion

    #region Deconstruction

    /// <summary>
    /// Deconstructs the ray into its points.
    /// </summary>
    /// <param name="point1">The ray's start point.</param>
    /// <param name="point2">The point that, together with <paramref name="point1"/>, defines the ray's direction.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly void Deconstruct(out Vector2 point1, out Vector2 point2)
    {
        point1 = Point1;
        point2 = Point2;
    }

    /// <summary>
    /// Conversion of a <see cref="Ray"/> to a tuple of <see cref="Vector2"/>s.
    /// </summary>
    /// <param name="ray">The ray to convert.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator (Vector2, Vector2)(in Ray ray) => (ray.Point1, ray.Point2);

    /// <summary>
    /// Conversion of a tuple of <see cref="Vector2"/>s to a <see cref="Ray"/>.
    /// </summary>
    /// <param name="tuple">The tuple to convert.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Ray(in (Vector2 point1, Vector2 point2) tuple) => new(tuple.point1, tuple.point2);

    #endregion

    #region Equality and comparison

    /// <inheritdoc cref="object.Equals(object?)"/>
    public override readonly bool Equals(object? obj) => obj is Ray ray && Equals(in ray);

    /// <inheritdoc cref="IEquatable{T}.Equals(T?)"/>
    /// <param name="ray">The <see cref="Ray"/> to compare to.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Equals(in Ray ray) => Point1.Equals(ray.Point1) && Point2.Equals(ray.Point2);
    /// <inheritdoc cref="IEquatable{T}.Equals(T?)"/>
    readonly bool IEquatable<Ray>.Equals(Ray other) => Equals(in other);

    /// <inheritdoc cref="IComparable.CompareTo(object?)"/>
    readonly int IComparable.CompareTo(object? obj) => CompareTo((Ray)obj);

    /// <inheritdoc cref="IComparable{T}.CompareTo(T?)"/>
    /// <param name="ray">The ray to compare to.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int CompareTo(in Ray ray)
    {
        int compare;
        // Ordering is by origin first, then by the second point. FindIntersection and the distance
        // methods rely on this total order to make their results symmetric.
        if ((compare = Point1.CompareTo(ray.Point1)) == 0)
            return Point2.CompareTo(ray.Point2);
        return compare;
    }
    /// <inheritdoc cref="IComparable{T}.CompareTo(T?)"/>
    readonly int IComparable<Ray>.CompareTo(Ray other) => CompareTo(other);

    /// <inheritdoc cref="I2DShape.GetHashCode"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override readonly int GetHashCode()
    {
        // This mixes both points with the usual 17/23 multiply-add. The order matters because
        // Point1 and Point2 are not interchangeable: swapping them gives a different ray and
        // usually a different hash.
        int hash = 17;
        hash = hash * 23 + Point1.GetHashCode();
        hash = hash * 23 + Point2.GetHashCode();
        return hash;
    }

    #endregion

    #region Transformations

    /// <inheritdoc cref="RotateAround(in Vector2, float, float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Ray RotateAround(in Vector2 point, float radians)
    {
        // Mathx.SinCos writes sin before cos, while the overload it calls takes cos before sin, so
        // the arguments are swapped on purpose.
        Mathx.SinCos(radians, out float sin, out float cos);
        return RotateAround(in point, cos, sin);
    }

    /// <inheritdoc cref="I2DShape.RotateAround(Vector2, float, float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Ray RotateAround(in Vector2 point, float cosRot, float sinRot)
    {
        // Both defining points are rotated, which turns the direction and moves the origin
        // together. Point2 stays an arbitrary point on the rotated ray.
        Vector2 point1 = Point1.RotateAround(point, cosRot, sinRot);
        Vector2 point2 = Point2.RotateAround(point, cosRot, sinRot);
        return new Ray(in point1, in point2);
    }

    /// <inheritdoc cref="I2DShape.RotateAroundOrigin(float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Ray RotateAroundOrigin(float radians)
    {
        // This has the same argument order swap as RotateAround: cos is passed first.
        Mathx.SinCos(radians, out float sin, out float cos);
        return RotateAroundOrigin(cos, sin);
    }

    /// <inheritdoc cref="I2DShape.RotateAroundOrigin(float, float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Ray RotateAroundOrigin(float cosRot, float sinRot)
    {
        Vector2 point1 = Point1.RotateAroundOrigin(cosRot, sinRot);
        Vector2 point2 = Point2.RotateAroundOrigin(cosRot, sinRot);
        return new Ray(in point1, in point2);
    }

    #endregion

    #region Containment

    /// <inheritdoc cref="IShapeMethods{T}.Contains(in T)"/>
    public readonly bool Contains(in IShape s) => GeometryHelpers.Contains(this, s);
    bool IShapeMethods<I2DShape>.Contains(in I2DShape s) => GeometryHelpers.Contains(this, s);

    /// <inheritdoc cref="I2DShape.Contains(in Vector2)"/>
    public readonly bool Contains(in Vector2 point) => DistanceSquaredTo(in point) == 0f;

    /// <inheritdoc cref="I2DShape.Contains(in Segment)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Contains(in Segment seg) => Contains(seg.Point1) && Contains(seg.Point2);

    /// <inheritdoc cref="I2DShape.Contains(in Ray)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Contains(in Ray ray) => Contains(ray.Point1) && Contains(ray.Point2)
        && (Point2.X - Point1.X) * (ray.Point2.X - ray.Point1.X) + (Point2.Y - Point1.Y) * (ray.Point2.Y - ray.Point1.Y) >= 0f;

    /// <inheritdoc cref="I2DShape.Contains(in Circle)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Contains(in Circle circle) => circle.Radius == 0f && Contains(circle.Center);

    /// <inheritdoc cref="I2DShape.Contains(in Rect)"/>
    public readonly bool Contains(in Rect rect)
    {
        // A ray that is neither horizontal nor vertical can only contain a degenerate rect that is
        // a single point, so the axis-aligned cases are handled first. Within those cases the rect
        // must have zero thickness, lie on the ray's line, and start at or beyond the origin in
        // the direction of travel.
        if (IsHorizontal)
        {
            if (rect.Height != 0f || rect.Y != Point1.Y)
                return false;
            // When Point2 is to the right, the ray extends toward +X, so the rect's left edge must
            // not be behind the origin. Otherwise the ray extends toward -X and its right edge is
            // the one checked.
            if (Point1.X < Point2.X)
                return rect.Left >= Point1.X;
            return rect.Right <= Point1.X;
        }
        else if (IsVertical)
        {
            if (rect.Width != 0f || rect.X != Point1.X)
                return false;
            if (Point1.Y < Point2.Y)
                return rect.Top >= Point1.Y;
            return rect.Bottom <= Point1.Y;
        }

        // A zero-length ray, where Point1 equals Point2, counts as horizontal and is handled
        // above, so this is reached only by sloped rays.
        if (rect.Width == 0f && rect.Height == 0f)
            return Contains(rect.Location);
        return false;
    }

    /// <inheritdoc cref="I2DShape.Contains(in RotRect)"/>
    public readonly bool Contains(in RotRect rr)
    {
        // Rotating the ray by the negative rotation about rr.Location puts it in the rect's
        // unrotated frame, so the axis-aligned test can be reused. The zero check skips the
        // trigonometry.
        if (rr.Rotation == Direction.Zero)
            return Contains(in rr.Rect);
        return RotateAround(rr.Location, -(float)rr.Rotation).Contains(in rr.Rect);
    }

    /// <inheritdoc cref="I2DShape.Contains(in Sector)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Contains(in Sector sector) => sector.Circle.Radius == 0f && Contains(sector.Circle.Center);

    /// <summary>
    /// A ray is bounded at its origin, so it can never contain an infinite line.
    /// </summary>
    readonly bool IShapeMethods<Line>.Contains(in Line line) => false;

    readonly bool IShapeMethods<IShape>.ContainedBy(in IShape s) => GeometryHelpers.ContainedBy(this, s);
    bool IShapeMethods<I2DShape>.ContainedBy(in I2DShape s) => GeometryHelpers.ContainedBy(this, s);
    /// <summary>
    /// Bounded shapes cannot contain an unbounded ray, so every containment test by a finite shape
    /// is false.
    /// </summary>
    readonly bool IShapeMethods<Circle>.ContainedBy(in Circle circle) => false;
    readonly bool IShapeMethods<Line>.ContainedBy(in Line line) => line.Contains(in this);
    readonly bool IShapeMethods<Ray>.ContainedBy(in Ray ray) => ray.Contains(in this);
    readonly bool IShapeMethods<Rect>.ContainedBy(in Rect rect) => false;
    readonly bool IShapeMethods<RotRect>.ContainedBy(in RotRect rr) => false;
    readonly bool IShapeMethods<Sector>.ContainedBy(in Sector sector) => false;
    readonly bool IShapeMethods<Segment>.ContainedBy(in Segment segment) => false;
    readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 point) => false;

    #endregion

    #region Intersections
    /// <inheritdoc cref="IShapeMethods{T}.FindIntersection(in T)"/>
    public readonly IShape? FindIntersection(in IShape s) => GeometryHelpers.FindIntersection(this, s);
    IShape? IShapeMethods<I2DShape>.FindIntersection(in I2DShape s) => GeometryHelpers.FindIntersection(this, s);

    /// <inheritdoc cref="IShapeMethods{T}.IntersectsWith(in T)"/>
    public readonly bool IntersectsWith(in IShape s) => GeometryHelpers.IntersectsWith(this, s);
    bool IShapeMethods<I2DShape>.IntersectsWith(in I2DShape s) => GeometryHelpers.IntersectsWith(this, s);

    /// <inheritdoc cref="I2DShape.IntersectsWith(in IShape, float, float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Segment seg, bool excludeOurPoint1 = false, bool excludeTheirPoint1 = false, bool excludeTheirPoint2 = false)
    {
        // Here t runs along the segment, from 0 at its Point1 to 1 at its Point2, and u runs along
        // this ray, with 0 at its origin. Only u has no upper bound, because the ray is unbounded
        // past its origin.
        if (GeometryHelpers.TryGetLineIntersectionT(seg.Point1, seg.Point2, Point1, Point2, out float t, out float u))
        {
            return GeometryHelpers.GreaterThan(t, 0f, excludeTheirPoint1)
                && GeometryHelpers.LessThan(t, 1f, excludeTheirPoint2)
                && GeometryHelpers.GreaterThan(u, 0f, excludeOurPoint1);
        }
        return false;
    }
    /// <inheritdoc cref="I2DShape.IntersectsWith(in IShape, float, float)"/>
    readonly bool IShapeMethods<Segment>.IntersectsWith(in Segment segment) => IntersectsWith(segment, false, false, false);

    /// <inheritdoc cref="I2DShape.IntersectsWith(in Ray, float, float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Ray ray, bool excludeOurPoint1 = false, bool excludeTheirPoint1 = false)
    {
        // Both parameters are bounded only from below, at each ray's origin. Parallel rays make
        // TryGetLineIntersectionT fail, so collinear overlapping rays report false here.
        if (GeometryHelpers.TryGetLineIntersectionT(ray.Point1, ray.Point2, Point1, Point2, out float t, out float u))
        {
            return GeometryHelpers.GreaterThan(t, 0f, excludeTheirPoint1)
                && GeometryHelpers.GreaterThan(u, 0f, excludeOurPoint1);
        }
        return false;
    }
    /// <inheritdoc cref="I2DShape.IntersectsWith(in IShape, float, float)"/>
    readonly bool IShapeMethods<Ray>.IntersectsWith(in Ray ray) => IntersectsWith(in ray, false, false);

    /// <inheritdoc cref="I2DShape.IntersectsWith(in Line, float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Line line, bool excludeOurPoint1 = false) => line.IntersectsWith(this, excludeOurPoint1);
    /// <inheritdoc cref="I2DShape.IntersectsWith(in IShape, float, float)"/>
    readonly bool IShapeMethods<Line>.IntersectsWith(in Line line) => IntersectsWith(in line, false);

    /// <inheritdoc cref="I2DShape.IntersectsWith(in Circle)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Circle circle) => circle.IntersectsWith(in this);

    /// <inheritdoc cref="I2DShape.IntersectsWith(in Sector)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Sector sector) => sector.IntersectsWith(in this);

    /// <inheritdoc cref="I2DShape.IntersectsWith(in Rect)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Rect rect) => rect.IntersectsWith(in this);

    /// <inheritdoc cref="I2DShape.IntersectsWith(in RotRect)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in RotRect rr) => rr.IntersectsWith(in this);

    /// <summary>
    /// A ray intersects a point only when it contains it, using the same exact-equality test.
    /// </summary>
    readonly bool IShapeMethods<Vector2>.IntersectsWith(in Vector2 point) => Contains(in point);

    /// <inheritdoc cref="IsParallelTo(in Line)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsParallelTo(in Segment seg) => Line.IsParallelTo(seg.Line);

    /// <inheritdoc cref="IsParallelTo(in Line)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsParallelTo(in Ray ray) => Line.IsParallelTo(ray.Line);

    /// <inheritdoc cref="I2DShape.IsParallelTo(in Line)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsParallelTo(in Line line) => Line.IsParallelTo(line);

    /// <inheritdoc cref="CoincidesWith(in Line)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool CoincidesWith(in Segment segment) => segment.Line.CoincidesWith(Line) && (Contains(segment.Point1) || Contains(segment.Point2));

    /// <inheritdoc cref="CoincidesWith(in Line)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool CoincidesWith(in Ray ray) => ray.Line.CoincidesWith(Line);

    /// <inheritdoc cref="I2DShape.CoincidesWith(in Line)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool CoincidesWith(in Line line) => line.CoincidesWith(Line);

    /// <inheritdoc cref="IShapeMethods{T}.FindIntersection(in T)"/>
    readonly IShape? IShapeMethods<Segment>.FindIntersection(in Segment s) => (IShape?)FindIntersection(s, false, false, false);
    /// <summary>
    /// <inheritdoc cref="I2DShape.FindIntersection(in Ray)"/>
    /// </summary>
    /// <param name="ray">The <see cref="Ray"/> to check for intersection with this ray.</param>
    /// <param name="excludeOurPoint1"><inheritdoc cref="I2DShape.IntersectsWith(in Segment, float, float)" path="/param[@name='excludeOurPoint1']"/></param>
    /// <param name="excludeTheirPoint1"><inheritdoc cref="I2DShape.IntersectsWith(in Segment, float, float)" path="/param[@name='excludeTheirPoint1']"/></param>
    /// <returns>A <see cref="Vector2"/> of the intersection point, or <c>null</c> if no intersection.</returns>
    public readonly Vector2? FindIntersection(in Ray ray, bool excludeOurPoint1 = false, bool excludeTheirPoint1 = false)
    {
        // Both orderings of the same pair of rays go through one canonical order, chosen by
        // CompareTo, so a.FindIntersection(b) and b.FindIntersection(a) run the same float
        // arithmetic and return the same point. The exclude flags are swapped together with the
        // rays so that each flag still applies to the ray it was given for.
        return CompareTo(ray) <= 0 ? findIntersection(in this, in ray, excludeOurPoint1, excludeTheirPoint1) : findIntersection(in ray, in this, excludeTheirPoint1, excludeOurPoint1);

        // t is the parameter along ray1 and u the parameter along ray2, and both must be at or
        // past each ray's origin. The point is rebuilt from ray1, which is the canonical first
        // ray, so the result does not depend on call order.
        static Vector2? findIntersection(in Ray ray1, in Ray ray2, bool excludeOurPoint1 = false, bool excludeTheirPoint1 = false)
        {
            if (GeometryHelpers.TryGetLineIntersectionT(ray1.Point1, ray1.Point2, ray2.Point1, ray2.Point2, out float t, out float u)
            && GeometryHelpers.GreaterThan(t, 0f, excludeOurPoint1)
            && GeometryHelpers.GreaterThan(u, 0f, excludeTheirPoint1))
                return GeometryHelpers.PointAt(ray1, t);
            return null;
        }
    }
    readonly IShape? IShapeMethods<Ray>.FindIntersection(in Ray s) => (IShape?)FindIntersection(s, false, false);

    /// <inheritdoc cref="I2DShape.FindIntersection(Line, float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2? FindIntersection(in Line line, bool excludeOurPoint1 = false) => line.FindIntersection(in this, excludeOurPoint1);
    readonly IShape? IShapeMethods<Line>.FindIntersection(in Line s) => (IShape?)FindIntersection(s, false);

    /// <inheritdoc cref="I2DShape.FindIntersection(in Circle)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment? FindIntersection(in Circle circle) => circle.FindIntersection(in this);
    readonly IShape? IShapeMethods<Circle>.FindIntersection(in Circle s) => (IShape?)FindIntersection(s);

    /// <inheritdoc cref="I2DShape.FindIntersection(in Rect)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment? FindIntersection(in Rect rect) => rect.FindIntersection(in this);
    readonly IShape? IShapeMethods<Rect>.FindIntersection(in Rect s) => (IShape?)FindIntersection(s);

    /// <inheritdoc cref="I2DShape.FindIntersection(in RotRect)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment? FindIntersection(in RotRect rr) => rr.FindIntersection(in this);
    readonly IShape? IShapeMethods<RotRect>.FindIntersection(in RotRect s) => (IShape?)FindIntersection(s);

    /// <inheritdoc cref="I2DShape.FindIntersection(in Vector2)"/>
    readonly IShape? IShapeMethods<Vector2>.FindIntersection(in Vector2 point) => Contains(point) ? point : null;
    /// <inheritdoc cref="I2DShape.FindIntersection(in Sector)"/>
    readonly IShape? IShapeMethods<Sector>.FindIntersection(in Sector s) => throw new NotSupportedException();

    #endregion

    #region Distances

    /// <inheritdoc cref="IShapeMethods{T}.DistanceTo(in T)"/>
    public readonly float DistanceTo(in IShape s) => GeometryHelpers.DistanceTo(this, s);
    float IShapeMethods<I2DShape>.DistanceTo(in I2DShape s) =>  GeometryHelpers.DistanceTo(this, s);
    /// <inheritdoc cref="IShapeMethods{T}.DistanceSquaredTo(in T)"/>
    public readonly float DistanceSquaredTo(in IShape s) => GeometryHelpers.DistanceSquaredTo(this, s);
    float IShapeMethods<I2DShape>.DistanceSquaredTo(in I2DShape s) =>  GeometryHelpers.DistanceSquaredTo(this, s);

    /// <inheritdoc cref="I2DShape.DistanceTo(in Vector2)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Vector2 point) => point.DistanceTo(FindClosestPoint(point));

    /// <inheritdoc cref="I2DShape.DistanceSquaredTo(in Vector2)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Vector2 point) => point.DistanceSquaredTo(FindClosestPoint(point));

    /// <inheritdoc cref="I2DShape.DistanceTo(in Segment)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Segment seg) => seg.DistanceTo(in this);

    /// <inheritdoc cref="I2DShape.DistanceSquaredTo(in Segment)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Segment seg) => seg.DistanceSquaredTo(in this);

    /// <inheritdoc cref="I2DShape.DistanceTo(in Ray)"/>
    public readonly float DistanceTo(in Ray ray)
    {
        // As in FindIntersection, the pair is put into canonical order first so that the distance
        // is symmetric in its arguments.
        return CompareTo(ray) <= 0 ? findDistance(in this, in ray) : findDistance(in ray, in this);

        // Two rays that do not cross are closest at one of their origins, so only the distance
        // from each origin to the other ray is needed. For example, rays from (0,0) toward (1,0)
        // and from (0,1) toward (1,1) are parallel, and both origin checks give 1.
        static float findDistance(in Ray before, in Ray after)
        {
            if (before.IntersectsWith(in after))
                return 0f;
            return MathF.Min(before.DistanceTo(after.Point1), after.DistanceTo(before.Point1));
        }
    }

    /// <inheritdoc cref="I2DShape.DistanceSquaredTo(in Ray)"/>
    public readonly float DistanceSquaredTo(in Ray ray)
    {
        // The squared form keeps the same canonical ordering and structure as DistanceTo, so that
        // the two stay consistent with each other.
        return CompareTo(ray) <= 0 ? findDistance(in this, in ray) : findDistance(in ray, in this);

        static float findDistance(in Ray before, in Ray after)
        {
            if (before.IntersectsWith(in after))
                return 0f;
            return MathF.Min(before.DistanceSquaredTo(after.Point1), after.DistanceSquaredTo(before.Point1));
        }
    }

    /// <inheritdoc cref="I2DShape.DistanceTo(in Line)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Line line) => line.DistanceTo(this);
    /// <inheritdoc cref="I2DShape.DistanceSquaredTo(in Line)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Line line) => line.DistanceSquaredTo(this);

    /// <inheritdoc cref="I2DShape.DistanceTo(in Circle)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Circle circle) => circle.DistanceTo(this);

    /// <inheritdoc cref="I2DShape.DistanceSquaredTo(in Circle)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Circle circle) => circle.DistanceSquaredTo(this);

    /// <inheritdoc cref="I2DShape.DistanceTo(in Sector)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Sector sector) => sector.DistanceTo(this);

    /// <inheritdoc cref="I2DShape.DistanceSquaredTo(in Sector)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Sector sector) => sector.DistanceSquaredTo(this);

    /// <inheritdoc cref="I2DShape.DistanceTo(in Rect)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Rect rect) => rect.DistanceTo(in this);

    /// <inheritdoc cref="I2DShape.DistanceSquaredTo(in Rect)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Rect rect) => rect.DistanceSquaredTo(in this);

    /// <inheritdoc cref="I2DShape.DistanceTo(in RotRect)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in RotRect rr) => rr.DistanceTo(in this);

    /// <inheritdoc cref="I2DShape.DistanceSquaredTo(in RotRect)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in RotRect rr) => rr.DistanceSquaredTo(in this);

    #endregion

    #region Edge-relative checks

    /// <inheritdoc cref="I2DShape.IsLeftOf(float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsLeftOf(float x) => Point1.IsLeftOf(x) && Point2.X <= Point1.X;

    /// <inheritdoc cref="I2DShape.IsRightOf(float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsRightOf(float x) => Point1.IsRightOf(x) && Point2.X >= Point1.X;

    /// <inheritdoc cref="I2DShape.IsAbove(float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsAbove(float y) => Point1.IsAbove(y) && Point2.Y <= Point1.Y;

    /// <inheritdoc cref="I2DShape.IsBelow(float)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsBelow(float y) => Point1.IsBelow(y) && Point2.Y >= Point1.Y;
    #endregion

    #region Format specifications

    /// <inheritdoc cref="ToString(string?, IFormatProvider?)"/>
    public override readonly string ToString() => $"{{Point1={Point1}, Point2={Point2}}}";
    /// <inheritdoc cref="ToString(string?, IFormatProvider?)"/>
    /// <param name="format">The format specifier.</param>
    public readonly string ToString(string format) => $"{{Point1={Point1.ToString(format)}, Point2={Point2.ToString(format)}}}";
    /// <inheritdoc cref="ToString(string?, IFormatProvider?)"/>
    /// <param name="provider">The format provider.</param>
    public readonly string ToString(IFormatProvider provider) => $"{{Point1={Point1.ToString(provider)}, Point2={Point2.ToString(provider)}}}";
    /// <inheritdoc cref="Object.ToString()"/>
    /// <param name="format"><inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)" path="/param[@name='format']"/></param>
    /// <param name="provider"><inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)" path="/param[@name='formatProvider']"/></param>
    public readonly string ToString(string format, IFormatProvider provider) => $"{{Point1={Point1.ToString(format, provider)}, Point2={Point2.ToString(format, provider)}}}";

    #endregion
}
