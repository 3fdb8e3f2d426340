/*
 * Models a 2D line segment as two ordered endpoints and answers shape queries about it:
 * containment, intersection, distance, parallelism, bounds and rotation. Most queries against
 * other shape kinds are forwarded to that shape's own method with this segment as the argument, or
 * to GeometryHelpers for the interface-typed overloads, so each pair of shape kinds is worked out
 * in one place. Segment-to-segment intersection and distance first order the pair with CompareTo,
 * so swapping the two operands runs the same computation. Endpoint order is significant for
 * equality, hashing, comparison and the start cell of the grid traversal. The grid traversal comes
 * in three forms, callback, list and lazy sequence, that share one stepping scheme.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixmeno.Serialization;
using Ixmeno.PortableHashing;
using Ixmeno.Developer.Editing;

namespace Ixmeno.Geometry;

[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
public partial struct Segment : IBounded2DShape, IEquatable<Segment>, IComparable, IComparable<Segment>, IFormattable
{
    /// <summary>
    /// First endpoint. It is the start cell of Raytrace and is compared before Point2 in CompareTo
    /// and Equals. It is a public mutable field, so a segment stored in a collection that is keyed
    /// by its hash must not be changed in place.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash, Editable]
    public Vector2 Point1;
    
    /// <summary>
    /// Second endpoint. Swapping it with Point1 gives the same set of points, but the result is not
    /// Equal and usually hashes and sorts differently.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash, Editable]
    public Vector2 Point2;
    
    /// <summary>
    /// Builds a new Line through both endpoints on every read. The parallel and coincidence tests
    /// below go through this property.
    /// </summary>
    public readonly Line Line
    {
        #region Getter
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new(in Point1, in Point2);
        #endregion
    }
    
    #region Measurements
    /// <summary>
    /// Euclidean distance between the endpoints. It is 0 for a degenerate segment whose endpoints
    /// coincide.
    /// </summary>
    public readonly float Length
    {
        #region Getter
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Point1.DistanceTo(in Point2);
        #endregion
    }

    /// <summary>
    /// Squared length, for ordering or threshold checks where the squared value suffices.
    /// </summary>
    public readonly float LengthSquared
    {
        #region Getter
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Point1.DistanceSquaredTo(in Point2);
        #endregion
    }
    #endregion
    
    #region Premade values
    /// <summary>
    /// Degenerate segment with both endpoints at the origin. Because its endpoints share X and Y,
    /// it reports both IsVertical and IsHorizontal.
    /// </summary>
    public static readonly Segment Zero = new(Vector2.Zero, Vector2.Zero);
    #endregion
    
    #region Orientation
    /// <summary>
    /// Exact float comparison with no tolerance. A segment whose endpoint X values differ only by
    /// rounding is not vertical.
    /// </summary>
    public readonly bool IsVertical
    {
        #region Getter
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Point1.X == Point2.X;
        #endregion
    }
    
    /// <summary>
    /// Exact comparison as for IsVertical. A point-like segment is also horizontal, which matters
    /// to the branch order in Contains(Rect).
    /// </summary>
    public readonly bool IsHorizontal
    {
        #region Getter
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Point1.Y == Point2.Y;
        #endregion
    }
    #endregion
    
    #region Bounds
    public readonly Rect BoundingRect
    {
        // Orders each axis independently, so the rect always has Left <= Right and Top <= Bottom.
        // For example, P1=(5,1) and P2=(2,4) give Left 2, Right 5, Top 1, Bottom 4.
        get {
            Rect rect = default;
            // On a tie (a vertical segment) the first branch is taken, and Left equals Right,
            // giving a zero-width rect.
            if (Point1.X <= Point2.X) {
                rect.Left  = Point1.X;
                rect.Right = Point2.X;
            }
            else {
                rect.Left  = Point2.X;
                rect.Right = Point1.X;
            }
            if (Point1.Y <= Point2.Y) {
                rect.Top    = Point1.Y;
                rect.Bottom = Point2.Y;
            }
            else {
                rect.Top    = Point2.Y;
                rect.Bottom = Point1.Y;
            }
            return rect;
        }
    }
    
    /// <summary>
    /// Circle centred on Center with radius half the length. For example, a segment of length 10
    /// gives radius 5.
    /// </summary>
    public readonly Circle BoundingCircle
    {
        #region Getter
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get {
            Vector2 c = Center;
            return new Circle(in c, Length / 2f);
        }
        #endregion
    }
    #endregion
    
    #region Constructors
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Segment(in Vector2 point1, in Vector2 point2)
    {
        Point1 = point1;
        Point2 = point2;
    }
    #endregion
    
    #region Deconstructor
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly void Deconstruct(out Vector2 point1, out Vector2 point2)
    {
        point1 = Point1;
        point2 = Point2;
    }
    #endregion
    
    #region Equality
    /// <summary>
    /// Boxed comparison. Any non-Segment object, including null, gives false instead of throwing.
    /// </summary>
    public override readonly bool Equals(object obj) => obj is Segment other && Equals(in other);
    
    /// <summary>
    /// Component-wise and order-sensitive. (A,B) is not equal to (B,A), even though both cover the
    /// same points.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Equals(in Segment seg)
        => Point1.Equals(in seg.Point1)
        && Point2.Equals(in seg.Point2);
    
    bool IEquatable<Segment>.Equals(Segment other) => Equals(in other);
    #endregion
    
    #region Comparison
    /// <summary>
    /// The unboxing cast throws for null or for an object that is not a Segment, rather than
    /// returning a sign.
    /// </summary>
    readonly int IComparable.CompareTo(object obj)
    {
        var other = (Segment)obj;
        return CompareTo(in other);
    }
    
    /// <summary>
    /// Lexicographic order: Point1 decides, and Point2 breaks ties. The segment intersection and
    /// distance methods rely on this being a total order, so that the lesser operand is picked the
    /// same way from either side.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int CompareTo(in Segment seg)
    {
        int compare = Point1.CompareTo(in seg.Point1);
        if (compare == 0) return Point2.CompareTo(in seg.Point2);
        return compare;
    }
    
    int IComparable<Segment>.CompareTo(Segment other) => CompareTo(in other);
    #endregion
    
    #region Hash code
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override readonly int GetHashCode()
    {
        // Multiply-and-add mix of the two endpoint hashes, equal to 8993 + 23*h1 + h2. Since h1
        // and h2 carry different weights, swapping the endpoints usually changes the hash,
        // consistent with Equals. Overflow wraps in the default unchecked context.
        int hash = 17;
        hash = hash * 23 + Point1.GetHashCode();
        hash = hash * 23 + Point2.GetHashCode();
        return hash;
    }
    #endregion
    
    #region Transformation
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment RotateAround(in Vector2 point, float radians)
    {
        // SinCos writes sin first and cos second, while the Vector2 rotation takes cos before sin.
        // The trig is computed once and shared by both endpoints.
        Mathx.SinCos(radians, out float sinRot, out float cosRot);
        var p1 = Point1.RotateAround(in point, cosRot, sinRot);
        var p2 = Point2.RotateAround(in point, cosRot, sinRot);
        return new(in p1, in p2);
    }
    
    /// <summary>
    /// Overload for callers that already hold the cosine and sine, such as when rotating many
    /// shapes by one angle. Note the argument order: cos first.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment RotateAround(in Vector2 point, float cosRot, float sinRot)
    {
        var p1 = Point1.RotateAround(in point, cosRot, sinRot);
        var p2 = Point2.RotateAround(in point, cosRot, sinRot);
        return new(in p1, in p2);
    }
    
    /// <summary>
    /// Same as RotateAround with the pivot at the origin. Each call returns a new segment and
    /// leaves this one unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment RotateAroundOrigin(float radians)
    {
        Mathx.SinCos(radians, out float sinRot, out float cosRot);
        var p1 = Point1.RotateAroundOrigin(cosRot, sinRot);
        var p2 = Point2.RotateAroundOrigin(cosRot, sinRot);
        return new(in p1, in p2);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment RotateAroundOrigin(float cosRot, float sinRot)
    {
        var p1 = Point1.RotateAroundOrigin(cosRot, sinRot);
        var p2 = Point2.RotateAroundOrigin(cosRot, sinRot);
        return new(in p1, in p2);
    }
    #endregion
    
    #region Collision
    #region Contains
    #region IShape
    /// <summary>
    /// Interface-typed entry point. GeometryHelpers picks the concrete pairing, so a caller holding
    /// only an IShape still reaches one of the typed overloads' logic.
    /// </summary>
    public readonly bool Contains(in IShape s) => GeometryHelpers.Contains(this, s);
    #endregion
    
    #region I2DShape
    bool IShapeMethods<I2DShape>.Contains(in I2DShape s) => GeometryHelpers.Contains(this, s);
    #endregion
    
    #region IBounded2DShape
    bool IShapeMethods<IBounded2DShape>.Contains(in IBounded2DShape s) => GeometryHelpers.Contains(this, s);
    #endregion 
    
    #region Vector2
    /// <summary>
    /// A point is on the segment only if its distance to the nearest point of the segment is
    /// exactly zero. There is no tolerance, so a point computed by float arithmetic to lie on the
    /// segment may still be rejected.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Contains(in Vector2 point)
        => DistanceSquaredTo(in point) == 0f;
    #endregion
    
    #region Segment
    /// <summary>
    /// A segment is convex, so holding both endpoints of the other segment means holding every
    /// point between them.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Contains(in Segment seg)
        => Contains(in seg.Point1) && Contains(in seg.Point2);
    #endregion
    
    #region Circle
    /// <summary>
    /// Only a zero-radius circle can fit inside a segment, so this reduces to the point test on its
    /// centre.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Contains(in Circle circle)
        => circle.Radius == 0f && Contains(in circle.Center);
    #endregion
    
    #region Rect
    public readonly bool Contains(in Rect rect)
    {
        // A horizontal segment can only hold a rect of zero height at the same Y whose X span lies
        // between the endpoints. For example, a segment from (0,2) to (10,2) holds a rect at Y 2
        // with height 0, Left 3 and Right 7. A point-like segment also enters this branch.
        if (IsHorizontal) {
            if (rect.Height != 0f || rect.Y != Point1.Y) return false;
            // The endpoints are ordered here because the segment may run right to left.
            if (Point1.X < Point2.X) return rect.Left >= Point1.X && rect.Right <= Point2.X;
            else                     return rect.Left >= Point2.X && rect.Right <= Point1.X;
        }
        else if (IsVertical) {
            // Mirror of the horizontal case: the rect must have zero width at the segment's X, and
            // its Y span must lie between the endpoints.
            if (rect.Width != 0f || rect.X != Point1.X) return false;
            if (Point1.Y < Point2.Y) return rect.Top >= Point1.Y && rect.Bottom <= Point2.Y;
            else                     return rect.Top >= Point2.Y && rect.Bottom <= Point1.Y;
        }
        else if (rect.Width == 0f && rect.Height == 0f)
            return Contains(rect.Location);
        else return false;
    }
    #endregion
    
    #region RotRect
    /// <summary>
    /// Instead of rotating the rectangle, this segment is turned by the opposite angle about the
    /// rectangle's Location. That puts both into the rectangle's unrotated frame, where the
    /// axis-aligned Contains(Rect) applies. A zero rotation skips the trig.
    /// </summary>
    public readonly bool Contains(in RotRect rr)
        => rr.Rotation == Direction.Zero
            ? Contains(in rr.Rect)
            : RotateAround(rr.Location, -(float)rr.Rotation).Contains(in rr.Rect);
    #endregion
    
    #region Sector
    /// <summary>
    /// As with a circle, only a sector with zero radius is a single point that a segment can hold.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Contains(in Sector sector)
        => sector.Circle.Radius == 0f && Contains(in sector.Circle.Center);
    #endregion
    
    #region Line
    /// <summary>
    /// A finite segment can never hold an unbounded line, so the answer is a constant false.
    /// </summary>
    readonly bool IShapeMethods<Line>.Contains(in Line line)
        => false;
    #endregion
    
    #region Ray
    /// <summary>
    /// A ray is unbounded in one direction, so a finite segment never holds it.
    /// </summary>
    readonly bool IShapeMethods<Ray>.Contains(in Ray ray)
        => false;
    #endregion
    #endregion
    #region ContainedBy
    #region IShape
    readonly bool IShapeMethods<IShape>.ContainedBy(in IShape s) => GeometryHelpers.ContainedBy(this, s);
    #endregion
    
    #region I2DShape
    bool IShapeMethods<I2DShape>.ContainedBy(in I2DShape s) => GeometryHelpers.ContainedBy(this, s);
    #endregion
    
    #region IBounded2DShape
    bool IShapeMethods<IBounded2DShape>.ContainedBy(in IBounded2DShape s) => GeometryHelpers.ContainedBy(this, s);
    #endregion
    
    #region Circle
    /// <summary>
    /// Containment by another shape is the reverse question, so it is asked of that shape with this
    /// segment as the argument. The other ContainedBy overloads below follow the same pattern.
    /// </summary>
    readonly bool IShapeMethods<Circle>.ContainedBy(in Circle circle)
        => circle.Contains(in this);
    #endregion
    
    #region Line
    readonly bool IShapeMethods<Line>.ContainedBy(in Line line)
        => line.Contains(in this);
    #endregion
    
    #region Ray
    readonly bool IShapeMethods<Ray>.ContainedBy(in Ray ray)
        => ray.Contains(in this);
    #endregion
    
    #region Rect
    readonly bool IShapeMethods<Rect>.ContainedBy(in Rect rect)
        => rect.Contains(in this);
    #endregion
    
    #region RotRect
    readonly bool IShapeMethods<RotRect>.ContainedBy(in RotRect rr)
        => rr.Contains(in this);
    #endregion
    
    #region Sector
    readonly bool IShapeMethods<Sector>.ContainedBy(in Sector sector)
        => sector.Contains(in this);
    #endregion
    
    #region Segment
    /// <summary>
    /// For two segments, this is true when the other segment holds both of this one's endpoints.
    /// </summary>
    readonly bool IShapeMethods<Segment>.ContainedBy(in Segment segment)
        => segment.Contains(in this);
    #endregion
    #endregion
    #region IntersectsWith
    #region IShape
    public readonly bool IntersectsWith(in IShape s) => GeometryHelpers.IntersectsWith(this, s);
    #endregion
    
    #region I2DShape
    bool IShapeMethods<I2DShape>.IntersectsWith(in I2DShape s) => GeometryHelpers.IntersectsWith(this, s);
    #endregion
    
    #region IBounded2DShape
    bool IShapeMethods<IBounded2DShape>.IntersectsWith(in IBounded2DShape s) => GeometryHelpers.IntersectsWith(this, s);
    #endregion
    
    #region Segment
    public readonly bool IntersectsWith(in Segment segment,
                                        bool excludeOurPoint1 = false,
                                        bool excludeOurPoint2 = false,
                                        bool excludeTheirPoint1 = false,
                                        bool excludeTheirPoint2 = false)
    {
        // tA is the parameter along the argument segment and tB the parameter along this one,
        // matching the order the endpoints are passed in. Both must fall within [0,1]. The 0 bound
        // is paired with the Point1 exclusion flag and the 1 bound with the Point2 flag, so each
        // flag can turn the check at that endpoint into a strict one. If no intersection
        // parameters are produced, the result is false.
        if (GeometryHelpers.TryGetLineIntersectionT(in segment.Point1, in segment.Point2, in Point1, in Point2, out float tA, out float tB))
            return GeometryHelpers.GreaterThan(tA, 0f, excludeTheirPoint1)
                && GeometryHelpers.LessThan(   tA, 1f, excludeTheirPoint2)
                && GeometryHelpers.GreaterThan(tB, 0f, excludeOurPoint1)
                && GeometryHelpers.LessThan(   tB, 1f, excludeOurPoint2);
        else return false;
    }
    /// <summary>
    /// Interface form with all endpoints included.
    /// </summary>
    readonly bool IShapeMethods<Segment>.IntersectsWith(in Segment segment)
        => IntersectsWith(in segment);
    #endregion
    
    #region Ray
    /// <summary>
    /// Delegates to the ray with the roles swapped. The ray's own start flag comes first, then this
    /// segment's two endpoint flags in order.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Ray ray,
                                        bool excludeOurPoint1 = false,
                                        bool excludeOurPoint2 = false,
                                        bool excludeTheirPoint1 = false)
        => ray.IntersectsWith(in this, excludeTheirPoint1, excludeOurPoint1, excludeOurPoint2);
    readonly bool IShapeMethods<Ray>.IntersectsWith(in Ray ray)
        => IntersectsWith(in ray);
    #endregion
    
    #region Line
    /// <summary>
    /// Delegates to the line, which has no endpoints, so only this segment's two flags are passed
    /// on.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Line line,
                                        bool excludeOurPoint1 = false,
                                        bool excludeOurPoint2 = false)
        => line.IntersectsWith(in this, excludeOurPoint1, excludeOurPoint2);
    readonly bool IShapeMethods<Line>.IntersectsWith(in Line line)
        => IntersectsWith(in line);
    #endregion
    
    #region Circle
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Circle circle) => circle.IntersectsWith(in this);
    #endregion
    
    #region Sector
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Sector sector) => sector.IntersectsWith(in this);
    #endregion
    
    #region Rect
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in Rect rect) => rect.IntersectsWith(in this);
    #endregion
    
    #region RotRect
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IntersectsWith(in RotRect rr) => rr.IntersectsWith(in this);
    #endregion
    
    #region Vector2
    /// <summary>
    /// A point intersects a segment exactly when it lies on it, using the same exact test as
    /// Contains.
    /// </summary>
    readonly bool IShapeMethods<Vector2>.IntersectsWith(in Vector2 point) => Contains(in point);
    #endregion
    #endregion
    
    #region Parallel
    /// <summary>
    /// Compares the supporting lines only, so parallelism ignores where along those lines the
    /// segments lie.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsParallelTo(in Segment seg) => Line.IsParallelTo(seg.Line);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsParallelTo(in Ray ray) => Line.IsParallelTo(ray.Line);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsParallelTo(in Line line) => Line.IsParallelTo(in line);
    #endregion
    
    #region Coincides
    /// <summary>
    /// The segments must lie on the same line and share at least one point. Testing all four
    /// endpoints covers overlap in any arrangement. For example, (0,0)-(10,0) and (3,0)-(5,0) pass
    /// because this segment contains (3,0). Collinear segments that touch only at an endpoint also
    /// count.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool CoincidesWith(in Segment segment)
        => segment.Line.CoincidesWith(Line)
        && (Contains(segment.Point1)
            || Contains(segment.Point2)
            || segment.Contains(Point1)
            || segment.Contains(Point2));
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool CoincidesWith(in Ray ray)
        => ray.CoincidesWith(in this);
    
    /// <summary>
    /// Only the supporting lines are compared here, since an unbounded line overlaps every segment
    /// lying on it.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool CoincidesWith(in Line line)
        => line.CoincidesWith(Line);
    #endregion
    
    #region Intersection
    #region IShape
    public readonly IShape? FindIntersection(in IShape s) => GeometryHelpers.FindIntersection(this, s);
    #endregion
    
    #region I2DShape
    IShape? IShapeMethods<I2DShape>.FindIntersection(in I2DShape s) => GeometryHelpers.FindIntersection(this, s);
    #endregion
    
    #region IBounded2DShape
    IShape? IShapeMethods<IBounded2DShape>.FindIntersection(in IBounded2DShape s) => GeometryHelpers.FindIntersection(this, s);
    #endregion
    
    #region Segment
    /// <summary>
    /// The exclusion flags travel with their segment. When the operands are swapped, the other
    /// segment's flags move into the first-operand slots, so each flag still applies to the same
    /// endpoint.
    /// </summary>
    public readonly Vector2? FindIntersection(in Segment segment,
                                              bool excludeOurPoint1   = false,
                                              bool excludeOurPoint2   = false,
                                              bool excludeTheirPoint1 = false,
                                              bool excludeTheirPoint2 = false)
    {
        if (CompareTo(in segment) <= 0) // We should always perform tests in a sorted order
            return Intersect(this, segment, excludeOurPoint1, excludeOurPoint2, excludeTheirPoint1, excludeTheirPoint2);
        else return Intersect(segment, this, excludeTheirPoint1, excludeTheirPoint2, excludeOurPoint1, excludeOurPoint2);
    }
    readonly IShape? IShapeMethods<Segment>.FindIntersection(in Segment s)
        => FindIntersection(in s);
    #endregion
    
    #region Ray
    /// <summary>
    /// Result is the crossing point, or null. The flags are reordered for the ray's method the same
    /// way as in IntersectsWith(Ray).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2? FindIntersection(in Ray ray,
                                              bool excludeOurPoint1 = false,
                                              bool excludeOurPoint2 = false,
                                              bool excludeTheirPoint1 = false)
        => ray.FindIntersection(in this, excludeTheirPoint1, excludeOurPoint1, excludeOurPoint2);
    readonly IShape? IShapeMethods<Ray>.FindIntersection(in Ray s)
        => FindIntersection(in s);
    #endregion
    
    #region Line
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2? FindIntersection(in Line line,
                                              bool excludeOurPoint1 = false,
                                              bool excludeOurPoint2 = false)
        => line.FindIntersection(in this, excludeOurPoint1, excludeOurPoint2);
    readonly IShape? IShapeMethods<Line>.FindIntersection(in Line s)
        => FindIntersection(in s);
    #endregion
    
    #region Circle
    /// <summary>
    /// The overlap of a segment with an area shape is returned as a segment, or null, from the
    /// other shape's method.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment? FindIntersection(in Circle circle) => circle.FindIntersection(in this);
    readonly IShape? IShapeMethods<Circle>.FindIntersection(in Circle s) => FindIntersection(in s);
    #endregion
    
    #region Rect
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment? FindIntersection(in Rect rect) => rect.FindIntersection(in this);
    readonly IShape? IShapeMethods<Rect>.FindIntersection(in Rect s) => FindIntersection(in s);
    #endregion
    
    #region RotRect
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Segment? FindIntersection(in RotRect rr) => rr.FindIntersection(in this);
    readonly IShape? IShapeMethods<RotRect>.FindIntersection(in RotRect s) => FindIntersection(in s);
    #endregion
    
    #region Sector
    readonly IShape? IShapeMethods<Sector>.FindIntersection(in Sector s)
        => throw new NotSupportedException();
    #endregion
    
    #region Vector2
    /// <summary>
    /// On a hit, the intersection is the point itself, returned through the IShape result. Off the
    /// segment, it is null.
    /// </summary>
    readonly IShape? IShapeMethods<Vector2>.FindIntersection(in Vector2 point)
    {
        if (!Contains(in point))
            return null;
        else return point;
    }
    #endregion
    #endregion
    
    #region Distance
    #region IShape
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in IShape s) => GeometryHelpers.DistanceTo(this, s);
    float IShapeMethods<I2DShape>.DistanceTo(in I2DShape s) => GeometryHelpers.DistanceTo(this, s);
    float IShapeMethods<IBounded2DShape>.DistanceTo(in IBounded2DShape s) => GeometryHelpers.DistanceTo(this, s);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in IShape s) => GeometryHelpers.DistanceSquaredTo(this, s);
    float IShapeMethods<I2DShape>.DistanceSquaredTo(in I2DShape s) => GeometryHelpers.DistanceSquaredTo(this, s);
    float IShapeMethods<IBounded2DShape>.DistanceSquaredTo(in IBounded2DShape s) => GeometryHelpers.DistanceSquaredTo(this, s);
    #endregion
    
    #region Vector2
    /// <summary>
    /// Measures from the point to the nearest point of the segment, so the result is 0 only for
    /// points on the segment.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Vector2 point)
        => point.DistanceTo(FindClosestPoint(in point));
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Vector2 point)
        => point.DistanceSquaredTo(FindClosestPoint(in point));
    #endregion
    
    #region Segment
    /// <summary>
    /// Ordering the pair by CompareTo makes a.DistanceTo(b) and b.DistanceTo(a) run the same
    /// computation with the same argument order, so both give the same float.
    /// </summary>
    public readonly float DistanceTo(in Segment seg)
    {
        if (CompareTo(in seg) <= 0) // We should always perform tests in a sorted order
            return Distance(in this, in seg);
        return Distance(in seg, in this);
    }
    /// <summary>
    /// Same ordering as DistanceTo, for the squared distance.
    /// </summary>
    public readonly float DistanceSquaredTo(in Segment seg)
    {
        if (CompareTo(in seg) <= 0) // We should always perform tests in a sorted order
            return DistanceSquared(in this, in seg);
        return DistanceSquared(in seg, in this);
    }
    #endregion
    
    #region Line
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Line line) => line.DistanceTo(in this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Line line) => line.DistanceSquaredTo(in this);
    #endregion

    #region Circle
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Circle circle) => circle.DistanceTo(in this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Circle circle) => circle.DistanceSquaredTo(in this);
    #endregion

    #region Sector
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Sector sector) => sector.DistanceTo(in this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Sector sector) => sector.DistanceSquaredTo(in this);
    #endregion

    #region Rect
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Rect rect) => rect.DistanceTo(in this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Rect rect) => rect.DistanceSquaredTo(in this);
    #endregion
    
    #region RotRect
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in RotRect rr) => rr.DistanceTo(in this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in RotRect rr) => rr.DistanceSquaredTo(in this);
    #endregion
    #endregion
    
    #region Left/right/etc.
    /// <summary>
    /// Both endpoints must pass. Because a segment is straight, this puts every point of it on that
    /// side.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsLeftOf(float x) => Point1.IsLeftOf(x) && Point2.IsLeftOf(x);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsRightOf(float x) => Point1.IsRightOf(x) && Point2.IsRightOf(x);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsAbove(float y) => Point1.IsAbove(y) && Point2.IsAbove(y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsBelow(float y) => Point1.IsBelow(y) && Point2.IsBelow(y);
    #endregion
    #endregion
    

    
    #region Utilities
    /// <summary>
    /// Visits, in path order, every unit grid cell the segment passes through, with cell (i,j)
    /// covering [i,i+1) x [j,j+1). The callback can set terminate to stop early, and the cell that
    /// set it has already been visited.
    /// </summary>
    public readonly void Raytrace(RaytraceCallback callbackPerCell)
    {
        if (callbackPerCell == null)
            throw new ArgumentNullException(nameof(callbackPerCell));
        
        // diffX and diffY are the absolute extents. The start cell is the floor of Point1, so
        // negative coordinates map to negative cell indices, for example -0.5 to -1.
        float diffX = Mathx.Abs(Point2.X - Point1.X), diffY = Mathx.Abs(Point2.Y - Point1.Y);
        int cellX = (int)Mathx.Floor(Point1.X), cellY = (int)Mathx.Floor(Point1.Y);
        
        // n starts at 1 for the start cell, and each axis adds the number of grid lines it
        // crosses. For example, P1=(0.5,0.5) and P2=(2.5,1.5) give n = 1 + 2 + 1 = 4.
        int n = 1, xInc, yInc;
        float error;
        
        // With no X extent, error is +infinity, so the loop always steps in Y.
        if (diffX == 0f) {
            xInc = 0;
            error = float.PositiveInfinity;
        }
        else if (Point2.X > Point1.X) {
            xInc = 1;
            n += (int)Mathx.Floor(Point2.X) - cellX;
            // Error holds the distance to the next vertical grid line scaled by diffY, minus the
            // distance to the next horizontal grid line scaled by diffX. A positive value means
            // the horizontal line is reached first. In the example above, this term is 0.5 * 1 =
            // 0.5.
            error = (Mathx.Floor(Point1.X) + 1f - Point1.X) * diffY;
        }
        else {
            xInc = -1;
            n += cellX - (int)Mathx.Floor(Point2.X);
            error = (Point1.X - Mathx.Floor(Point1.X)) * diffY;
        }
        
        // With no Y extent but some X extent, subtracting infinity leaves error at -infinity, so
        // every step is in X.
        if (diffY == 0f) {
            yInc = 0;
            error -= float.PositiveInfinity;
        }
        else if (Point2.Y > Point1.Y) {
            yInc = 1;
            n += (int)Mathx.Floor(Point2.Y) - cellY;
            // In the example, this subtracts 0.5 * 2 = 1, leaving error at -0.5. The cells then
            // come out as (0,0), (1,0), (1,1), (2,1).
            error -= (Mathx.Floor(Point1.Y) + 1f - Point1.Y) * diffX;
        }
        else {
            yInc = -1;
            n += cellY - (int)Mathx.Floor(Point2.Y);
            error -= (Point1.Y - Mathx.Floor(Point1.Y)) * diffX;
        }
        
        // Each pass visits the current cell and then moves one cell in exactly one axis. Exactly n
        // cells are produced even if floating point error drifts. When the path passes exactly
        // through a grid corner, error is 0 and the x step is taken first, unless it runs left: a
        // path ending on that corner is then still in the cell right of it, so y goes first.
        for (; n > 0; --n) {
            // Reset before every call, so the callback must set terminate again to stop; a stale
            // true cannot carry over.
            bool terminate = false;
            callbackPerCell(new IntVector2(cellX, cellY), ref terminate);
            
            if (terminate) return;
            
            // Stepping in Y moves the next horizontal grid line one unit further away, so diffX is
            // subtracted. Stepping in X adds diffY. Only the sign of error is ever used.
            if (error > 0 || error == 0 && xInc < 0) {
                cellY += yInc;
                error -= diffX;
            }
            else {
                cellX += xInc;
                error += diffY;
            }
        }
    }
    
    /// <summary>
    /// Same traversal as the callback form, but it appends every cell to the caller's list.
    /// Existing entries are kept, not cleared.
    /// </summary>
    public readonly void Raytrace(List<IntVector2> cells)
    {
        if (cells == null)
            throw new ArgumentNullException(nameof(cells));
        
        float diffX = Mathx.Abs(Point2.X - Point1.X), diffY = Mathx.Abs(Point2.Y - Point1.Y);
        int cellX = (int)Mathx.Floor(Point1.X), cellY = (int)Mathx.Floor(Point1.Y);
        
        int n = 1, xInc, yInc;
        float error;
        
        if (diffX == 0f) {
            xInc = 0;
            error = float.PositiveInfinity;
        }
        else if (Point2.X > Point1.X) {
            xInc = 1;
            n += (int)Mathx.Floor(Point2.X) - cellX;
            error = (Mathx.Floor(Point1.X) + 1f - Point1.X) * diffY;
        }
        else {
            xInc = -1;
            n += cellX - (int)Mathx.Floor(Point2.X);
            error = (Point1.X - Mathx.Floor(Point1.X)) * diffY;
        }
        
        if (diffY == 0f) {
            yInc = 0;
            error -= float.PositiveInfinity;
        }
        else if (Point2.Y > Point1.Y) {
            yInc = 1;
            n += (int)Mathx.Floor(Point2.Y) - cellY;
            error -= (Mathx.Floor(Point1.Y) + 1f - Point1.Y) * diffX;
        }
        else {
            yInc = -1;
            n += cellY - (int)Mathx.Floor(Point2.Y);
            error -= (Point1.Y - Mathx.Floor(Point1.Y)) * diffX;
        }
        
        // Visits exactly n cells, with the same tie rule at grid corners as the callback form.
        for (; n > 0; --n) {
            cells.Add(new IntVector2(cellX, cellY));
            
            if (error > 0 || error == 0 && xInc < 0) {
                cellY += yInc;
                error -= diffX;
            }
            else {
                cellX += xInc;
                error += diffY;
            }
        }
    }
    
    /// <summary>
    /// Lazy form of the same traversal. Nothing is computed until the sequence is enumerated, and
    /// enumeration can stop at any cell.
    /// </summary>
    public readonly IEnumerable<IntVector2> Raytrace()
    {
        float diffX = Mathx.Abs(Point2.X - Point1.X), diffY = Mathx.Abs(Point2.Y - Point1.Y);
        int cellX = (int)Mathx.Floor(Point1.X), cellY = (int)Mathx.Floor(Point1.Y);
        
        int n = 1, xInc, yInc;
        float error;
        
        if (diffX == 0f) {
            xInc = 0;
            error = float.PositiveInfinity;
        }
        else if (Point2.X > Point1.X) {
            xInc = 1;
            n += (int)Mathx.Floor(Point2.X) - cellX;
            error = (Mathx.Floor(Point1.X) + 1f - Point1.X) * diffY;
        }
        else {
            xInc = -1;
            n += cellX - (int)Mathx.Floor(Point2.X);
            error = (Point1.X - Mathx.Floor(Point1.X)) * diffY;
        }
        
        if (diffY == 0f) {
            yInc = 0;
            error -= float.PositiveInfinity;
        }
        else if (Point2.Y > Point1.Y) {
            yInc = 1;
            n += (int)Mathx.Floor(Point2.Y) - cellY;
            error -= (Mathx.Floor(Point1.Y) + 1f - Point1.Y) * diffX;
        }
        else {
            yInc = -1;
            n += cellY - (int)Mathx.Floor(Point2.Y);
            error -= (Point1.Y - Mathx.Floor(Point1.Y)) * diffX;
        }
        
        // Each MoveNext yields the current cell and then advances one cell along a single axis.
        for (; n > 0; --n) {
            yield return new IntVector2(cellX, cellY);
            
            if (error > 0 || error == 0 && xInc < 0) {
                cellY += yInc;
                error -= diffX;
            }
            else {
                cellX += xInc;
                error += diffY;
            }
        }
    }
    #endregion
    
    #region Strings
    /// <summary>
    /// Doubled braces in the interpolated string produce literal braces around the two fields.
    /// </summary>
    public override readonly string ToString() => $"{{Point1={Point1}, Point2={Point2}}}";
    public readonly string ToString(string format) => $"{{Point1={Point1.ToString(format)}, Point2={Point2.ToString(format)}}}";
    public readonly string ToString(IFormatProvider provider) => $"{{Point1={Point1.ToString(provider)}, Point2={Point2.ToString(provider)}}}";
    /// <summary>
    /// Both endpoints use the same format and provider, which fits the IFormattable contract.
    /// </summary>
    public readonly string ToString(string format, IFormatProvider provider) => $"{{Point1={Point1.ToString(format, provider)}, Point2={Point2.ToString(format, provider)}}}";
    #endregion

    #region Operators
    #region Tuples
    /// <summary>
    /// Lets a segment be deconstructed into or assigned to a (point1, point2) tuple, keeping the
    /// endpoint order.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator (Vector2 point1, Vector2 point2)(in Segment segment)
        => new(segment.Point1, segment.Point2);
    
    /// <summary>
    /// Allows writing Segment s = (a, b), with a becoming Point1 and b becoming Point2.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Segment(in (Vector2 point1, Vector2 point2) tuple)
        => new(in tuple.point1, in tuple.point2);
    #endregion
    #endregion
}
