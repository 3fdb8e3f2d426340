/*
 * Models a circular slice as a Circle paired with an Arc, where the arc's near edge and angular
 * width select which directions from the center belong to the shape. Size measures scale the full
 * circle's area and perimeter by the arc's share of a full turn. Most containment, intersection
 * and distance queries share one pattern: they first test against the whole circle, return early
 * for a 360-degree arc, and then either check whether a key point's direction from the center
 * falls inside the arc or fall back to the two straight radii, NearSegment and FarSegment.
 * IShape-typed overloads hand the pair to GeometryHelpers, and explicit interface members forward
 * to the typed overloads. Bounds and side tests are built from GetBoundingPoints, which yields the
 * apex, the two arc endpoints and any axis-extreme circle points the arc spans.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry
{
    /// <summary>
    /// A sector (also called a circular sector, circle sector, or simply just sector) is a region
    /// bounded by a circle and two radii, resembles a slice of a circular pizza.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    [ReflectivePortableHashing(Explicit = true)]
    [ReflectiveEditing(Explicit = true)]
    public partial struct Sector : IBounded2DShape, IShapeMethods<Circle>, IShapeMethods<Line>, IShapeMethods<Ray>, IShapeMethods<Rect>, IShapeMethods<RotRect>, IShapeMethods<Sector>, IShapeMethods<Segment>, IShapeMethods<Vector2>, IEquatable<Sector>, IComparable, IComparable<Sector>, IFormattable
    {
        /// <summary>
        /// Supplies the center and radius; every query here reads Circle.Center and Circle.Radius
        /// as the apex and the length of the straight edges.
        /// </summary>
        [Serialize(InheritMember = true)]
        [PortableHash]
        [Editable]
        public Circle Circle;

        /// <summary>
        /// Selects the angular part of the circle; NearEdge and FarEdge bound it and Width is its
        /// span, with a width equal to Angle.ThreeSixty treated as the whole circle throughout.
        /// </summary>
        [Serialize(InheritMember = true)]
        [PortableHash]
        [Editable]
        public Arc Arc;

        /// <summary>
        /// Gives the arc's share of a full turn, Width divided by tau; for example, a width of pi/2
        /// yields 0.25, and a full 360-degree arc yields 1.
        /// </summary>
        public readonly float CircleFraction
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (float)Arc.Width / MathF.Tau;
        }

        /// <summary>
        /// Scales the full circle's area by CircleFraction, so a half-turn arc gives half of
        /// Circle.Area.
        /// </summary>
        public readonly float Area
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Circle.Area * CircleFraction;
        }
        /// <summary>
        /// Gives the length of the curved edge only, as the circle's perimeter scaled by
        /// CircleFraction.
        /// </summary>
        public readonly float ArcLength
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Circle.Perimeter * CircleFraction;
        }

        /// <summary>
        /// Adds the two straight radii, each of length Radius, to the curved edge to give the full
        /// outline length.
        /// </summary>
        public readonly float Perimeter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ArcLength + Circle.Radius * 2;
        }

        /// <summary>
        /// Built from GetBoundingPoints, so the rectangle covers the apex, both arc endpoints and
        /// any axis-extreme points of the circle that lie inside the arc.
        /// </summary>
        public readonly Rect BoundingRect
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Rect.BoundPoints(GetBoundingPoints());
        }

        /// <summary>
        /// Straight edge from the center to the circle point at the arc's near edge; it is rebuilt
        /// on every read, not stored.
        /// </summary>
        public readonly Segment NearSegment
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new(Circle.Center, Circle.FindPointAtDirection((float)Arc.NearEdge));
        }

        /// <summary>
        /// Straight edge from the center to the circle point at the arc's far edge; like
        /// NearSegment it is recomputed on each access.
        /// </summary>
        public readonly Segment FarSegment
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new(Circle.Center, Circle.FindPointAtDirection((float)Arc.FarEdge));
        }

        /// <summary>
        /// Degenerate sector at the origin with zero radius, zero starting direction and zero
        /// width.
        /// </summary>
        public static readonly Sector Zero = new Sector(Vector2.Zero, 0, Direction.Zero, Angle.Zero);

        /// <summary>
        /// Constructs a new <see cref="Sector"/> with the specified circle and arc.
        /// </summary>
        /// <param name="circle">The circle.</param>
        /// <param name="arc">The arc.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Sector(in Circle circle, in Arc arc)
        {
            // Stores both parts as given; no normalization is applied here.
            Circle = circle;
            Arc = arc;
        }

        /// <summary>
        /// Constructs a new <see cref="Sector"/> with the specified properties.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="nearEdge">The near edge.</param>
        /// <param name="width">The width.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Sector(in Vector2 center, float radius, Direction nearEdge, Angle width)
        {
            // Builds the circle from a center vector and the arc from a starting direction and
            // width.
            Circle = new Circle(center, radius);
            Arc = new Arc(nearEdge, width);
        }

        /// <summary>
        /// Constructs a new <see cref="Sector"/> with the specified properties.
        /// </summary>
        /// <param name="x">The center point's x-coordinate.</param>
        /// <param name="y">The center point's y-coordinate.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="nearEdge">The near edge.</param>
        /// <param name="width">The width.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Sector(float x, float y, float radius, Direction nearEdge, Angle width)
        {
            // Same as the center-vector overload, but takes the center as separate coordinates.
            Circle = new Circle(x, y, radius);
            Arc = new Arc(nearEdge, width);
        }

        /// <inheritdoc/>
        public override readonly bool Equals(object? obj) => obj is Sector s && Equals(s);

        /// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(in Sector sector) => Circle.Equals(sector.Circle) && Arc.Equals(sector.Arc);

        /// <summary>
        /// Routes the interface call to the in-parameter Equals, so both paths compare Circle and
        /// then Arc.
        /// </summary>
        bool IEquatable<Sector>.Equals(Sector other) => Equals(other);

        /// <summary>
        /// Casting object to Sector throws InvalidCastException for a different type, and unboxing
        /// null throws NullReferenceException; there is no null ordering here.
        /// </summary>
        readonly int IComparable.CompareTo(object? obj) => CompareTo((Sector)obj!);

        /// <inheritdoc cref="IComparable{T}.CompareTo(T?)"/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly int CompareTo(in Sector sector)
        {
            // Orders sectors by Circle first and by Arc only when the circles compare equal;
            // DistanceTo(Sector) relies on this ordering to pick a fixed role for each operand.
            int c = Circle.CompareTo(sector.Circle);
            if (c != 0) return c;
            return Arc.CompareTo(sector.Arc);
        }

        int IComparable<Sector>.CompareTo(Sector other) => CompareTo(other);

        /// <summary>
        /// Combines the two part hashes as (17 * 23 + circleHash) * 23 + arcHash, so equal sectors,
        /// which need equal Circle and Arc, produce equal hashes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override readonly int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + Circle.GetHashCode();
            hash = hash * 23 + Arc.GetHashCode();
            return hash;
        }

        /// <inheritdoc cref="IShapeMethods{TShape}.RotateAround(in TShape, Direction)"/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly Sector RotateAround(in Vector2 point, float radians)
        {
            // The circle's center moves around the pivot, and the arc is turned by the same angle,
            // so the slice keeps the same orientation relative to its center.
            var newCircle = Circle.RotateAround(point, radians);
            var newArc = Arc.Rotate(radians);
            return new Sector(newCircle, newArc);
        }

        /// <inheritdoc cref="IShapeMethods{TShape}.RotateAround(in TShape, Direction)"/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly Sector RotateAroundOrigin(float radians)
        {
            // Same as RotateAround but uses the origin as the pivot; the arc still turns by the
            // full angle.
            var newCircle = Circle.RotateAroundOrigin(radians);
            var newArc = Arc.Rotate(radians);
            return new Sector(newCircle, newArc);
        }

        /// <summary>
        /// IShape-typed overloads pass this sector and the other shape to GeometryHelpers.Contains
        /// instead of testing here.
        /// </summary>
        public readonly bool Contains(in IShape s) => GeometryHelpers.Contains(this, s);
        bool IShapeMethods<I2DShape>.Contains(in I2DShape s) => GeometryHelpers.Contains(this, s);
        bool IShapeMethods<IBounded2DShape>.Contains(in IBounded2DShape s) => GeometryHelpers.Contains(this, s);

        public readonly bool Contains(in Vector2 point)
        {
            // The point must lie in the full circle first. The || chain evaluates left to right,
            // so DirectionTo is never computed for the center point itself.
            if (!Circle.Contains(point)) return false;
            // The full-circle case skips the direction test. A 360-degree arc accepts every
            // direction, and the center itself has no meaningful direction from the center: as
            // the apex it belongs to every slice.
            return Arc.Width == Angle.ThreeSixty || point == Circle.Center || Arc.Contains(Circle.Center.DirectionTo(point));
        }

        /// <summary>
        /// A segment is inside only when it is inside the circle and, for a partial arc, both
        /// endpoints lie in the slice.
        /// </summary>
        public readonly bool Contains(in Segment segment)
        {
            if (!Circle.Contains(segment)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;

            if (Contains(segment.Point1) && Contains(segment.Point2))
            {
                // Below 180 degrees the slice is convex, so two contained endpoints imply the
                // whole segment is inside. At 180 or more, a segment can cut across the missing
                // wedge near the apex, so the segment's point nearest the center is also tested.
                if ((float)Arc.Width < (float)Angle.OneEighty) return true;
                return Contains(segment.FindClosestPoint(Circle.Center));
            }

            return false;
        }

        /// <summary>
        /// An unrotated rectangle is tested directly. Otherwise the sector is rotated by the
        /// negative of the rectangle's rotation around the rectangle's location, which turns the
        /// rectangle back to axis-aligned in that frame so the plain Rect test can be used.
        /// </summary>
        public readonly bool Contains(in RotRect rr)
        {
            if (rr.Rotation == Direction.Zero) return Contains(rr.Rect);
            return RotateAround(rr.Location, -(float)rr.Rotation).Contains(rr.Rect);
        }

        /// <summary>
        /// A bounded sector cannot hold an unbounded line or ray, so these tests are fixed at
        /// false.
        /// </summary>
        readonly bool IShapeMethods<Line>.Contains(in Line s) => false;
        readonly bool IShapeMethods<Ray>.Contains(in Ray s) => false;

        /// <summary>
        /// Each ContainedBy answers the reverse question by asking the other shape whether it
        /// contains this sector.
        /// </summary>
        readonly bool IShapeMethods<IShape>.ContainedBy(in IShape s) => GeometryHelpers.ContainedBy(this, s);
        bool IShapeMethods<I2DShape>.ContainedBy(in I2DShape s) => GeometryHelpers.ContainedBy(this, s);
        bool IShapeMethods<IBounded2DShape>.ContainedBy(in IBounded2DShape s) => GeometryHelpers.ContainedBy(this, s);
        readonly bool IShapeMethods<Circle>.ContainedBy(in Circle circle) => circle.Contains(this);
        readonly bool IShapeMethods<Line>.ContainedBy(in Line line) => line.Contains(this);
        readonly bool IShapeMethods<Ray>.ContainedBy(in Ray ray) => ray.Contains(this);
        readonly bool IShapeMethods<Rect>.ContainedBy(in Rect rect) => rect.Contains(this);
        readonly bool IShapeMethods<RotRect>.ContainedBy(in RotRect rr) => rr.Contains(this);
        readonly bool IShapeMethods<Sector>.ContainedBy(in Sector sector) => sector.Contains(this);
        readonly bool IShapeMethods<Segment>.ContainedBy(in Segment segment) => segment.Contains(this);

        /// <summary>
        /// The IShape-typed intersection tests are passed to GeometryHelpers.IntersectsWith along
        /// with this sector.
        /// </summary>
        public readonly bool IntersectsWith(in IShape s) => GeometryHelpers.IntersectsWith(this, s);
        bool IShapeMethods<I2DShape>.IntersectsWith(in I2DShape s) => GeometryHelpers.IntersectsWith(this, s);
        bool IShapeMethods<IBounded2DShape>.IntersectsWith(in IBounded2DShape s) => GeometryHelpers.IntersectsWith(this, s);

        /// <summary>
        /// After a circle hit, a partial arc reports an intersection when the segment point closest
        /// to the center lies in an arc direction, or when the segment crosses either straight
        /// edge.
        /// </summary>
        public readonly bool IntersectsWith(in Segment segment)
        {
            if (!Circle.IntersectsWith(segment)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;

            if (Arc.Contains(Circle.Center.DirectionTo(segment.FindClosestPoint(Circle.Center))) ||
                segment.IntersectsWith(NearSegment) ||
                segment.IntersectsWith(FarSegment))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same scheme as the segment case, using the point on the ray closest to the
        /// center.
        /// </summary>
        public readonly bool IntersectsWith(in Ray ray)
        {
            if (!Circle.IntersectsWith(ray)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;

            if (Arc.Contains(Circle.Center.DirectionTo(ray.FindClosestPoint(Circle.Center))) ||
                ray.IntersectsWith(NearSegment) ||
                ray.IntersectsWith(FarSegment))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same scheme, but takes the direction from the center to the line itself
        /// rather than to a computed closest point.
        /// </summary>
        public readonly bool IntersectsWith(in Line line)
        {
            if (!Circle.IntersectsWith(line)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;

            if (Arc.Contains(Circle.Center.DirectionTo(line)) ||
                line.IntersectsWith(NearSegment) ||
                line.IntersectsWith(FarSegment))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The other circle counts as hitting the slice when its center lies in an arc direction,
        /// or when it touches either straight edge.
        /// </summary>
        public readonly bool IntersectsWith(in Circle circle)
        {
            if (!Circle.IntersectsWith(circle)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;

            if (Arc.Contains(Circle.Center.DirectionTo(circle.Center)) ||
                circle.IntersectsWith(NearSegment) ||
                circle.IntersectsWith(FarSegment))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls the other sector's circle overload with this full circle, which rejects pairs
        /// whose shapes cannot meet. It then checks the direction to the other sector's point
        /// nearest this center, and finally each of this sector's straight edges against the other
        /// sector.
        /// </summary>
        public readonly bool IntersectsWith(in Sector sector)
        {
            if (!sector.IntersectsWith(Circle)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;

            if (Arc.Contains(Circle.Center.DirectionTo(sector.ClampPoint(Circle.Center))) ||
                sector.IntersectsWith(NearSegment) ||
                sector.IntersectsWith(FarSegment))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires the rectangle to meet the full circle, then tests the direction to the
        /// rectangle point nearest the center, and finally each straight edge against the
        /// rectangle.
        /// </summary>
        public readonly bool IntersectsWith(in Rect rect)
        {
            if (!rect.IntersectsWith(Circle)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;

            if (Arc.Contains(Circle.Center.DirectionTo(rect.ClampPoint(Circle.Center))) ||
                rect.IntersectsWith(NearSegment) ||
                rect.IntersectsWith(FarSegment))
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IShapeMethods{TShape}.IntersectsWith(in TShape)"/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IntersectsWith(in RotRect rr) => rr.IntersectsWith(this);

        /// <summary>
        /// A point intersects the sector exactly when the sector contains it.
        /// </summary>
        readonly bool IShapeMethods<Vector2>.IntersectsWith(in Vector2 s) => Contains(s);

        readonly IShape? IShapeMethods<IShape>.FindIntersection(in IShape s) => GeometryHelpers.FindIntersection(this, s);
        IShape? IShapeMethods<I2DShape>.FindIntersection(in I2DShape s) => GeometryHelpers.FindIntersection(this, s);
        IShape? IShapeMethods<IBounded2DShape>.FindIntersection(in IBounded2DShape s) => GeometryHelpers.FindIntersection(this, s);

        /// <summary>
        /// A point contained in the sector is its own intersection; otherwise the result is null.
        /// </summary>
        readonly IShape? IShapeMethods<Vector2>.FindIntersection(in Vector2 point)
        {
            if (!Contains(point)) return null;
            return point;
        }

        /// <summary>
        /// The IShape-typed distance overloads are passed to GeometryHelpers along with this
        /// sector.
        /// </summary>
        public readonly float DistanceTo(in IShape s) => GeometryHelpers.DistanceTo(this, s);
        float IShapeMethods<I2DShape>.DistanceTo(in I2DShape s) => GeometryHelpers.DistanceTo(this, s);
        float IShapeMethods<IBounded2DShape>.DistanceTo(in IBounded2DShape s) => GeometryHelpers.DistanceTo(this, s);
        public readonly float DistanceSquaredTo(in IShape s) => GeometryHelpers.DistanceSquaredTo(this, s);
        float IShapeMethods<I2DShape>.DistanceSquaredTo(in I2DShape s) => GeometryHelpers.DistanceSquaredTo(this, s);
        float IShapeMethods<IBounded2DShape>.DistanceSquaredTo(in IBounded2DShape s) => GeometryHelpers.DistanceSquaredTo(this, s);

        /// <summary>
        /// When the point lies in an arc direction, the nearest part is the curved circle region,
        /// so the circle's distance applies. Otherwise the nearest part is one of the straight
        /// edges, and the smaller of the two edge distances is returned.
        /// </summary>
        public readonly float DistanceTo(in Vector2 point)
        {
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(point))) return Circle.DistanceTo(point);
            return Mathx.Min(NearSegment.DistanceTo(point), FarSegment.DistanceTo(point));
        }
        /// <summary>
        /// Same choice as DistanceTo(Vector2), but with squared distances; min of squares picks the
        /// same edge because squaring keeps the order of non-negative values.
        /// </summary>
        public readonly float DistanceSquaredTo(in Vector2 point)
        {
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(point))) return Circle.DistanceSquaredTo(point);
            return Mathx.Min(NearSegment.DistanceSquaredTo(point), FarSegment.DistanceSquaredTo(point));
        }

        /// <summary>
        /// Uses the segment point nearest the center to decide between the circle branch and the
        /// two-edge branch. In the edge branch, the result is the smaller of each straight edge's
        /// distance to the whole segment.
        /// </summary>
        public readonly float DistanceTo(in Segment seg)
        {
            var closestPoint = seg.FindClosestPoint(Circle.Center);
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(closestPoint))) return Circle.DistanceTo(closestPoint);
            return Mathx.Min(NearSegment.DistanceTo(seg), FarSegment.DistanceTo(seg));
        }

        /// <summary>
        /// Squared form of DistanceTo(Segment), with the same branch choice.
        /// </summary>
        public readonly float DistanceSquaredTo(in Segment seg)
        {
            var closestPoint = seg.FindClosestPoint(Circle.Center);
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(closestPoint))) return Circle.DistanceSquaredTo(closestPoint);
            return Mathx.Min(NearSegment.DistanceSquaredTo(seg), FarSegment.DistanceSquaredTo(seg));
        }

        /// <summary>
        /// Same approach as the segment overload, based on the ray point nearest the center.
        /// </summary>
        public readonly float DistanceTo(in Ray ray)
        {
            var closestPoint = ray.FindClosestPoint(Circle.Center);
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(closestPoint))) return Circle.DistanceTo(closestPoint);
            return Mathx.Min(NearSegment.DistanceTo(ray), FarSegment.DistanceTo(ray));
        }

        /// <summary>
        /// Squared form of DistanceTo(Ray).
        /// </summary>
        public readonly float DistanceSquaredTo(in Ray ray)
        {
            var closestPoint = ray.FindClosestPoint(Circle.Center);
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(closestPoint))) return Circle.DistanceSquaredTo(closestPoint);
            return Mathx.Min(NearSegment.DistanceSquaredTo(ray), FarSegment.DistanceSquaredTo(ray));
        }

        /// <summary>
        /// Same approach, using the point on the line nearest the center.
        /// </summary>
        public readonly float DistanceTo(in Line line)
        {
            var closestPoint = line.FindClosestPoint(Circle.Center);
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(closestPoint))) return Circle.DistanceTo(closestPoint);
            return Mathx.Min(NearSegment.DistanceTo(line), FarSegment.DistanceTo(line));
        }

        /// <summary>
        /// Squared form of DistanceTo(Line).
        /// </summary>
        public readonly float DistanceSquaredTo(in Line line)
        {
            var closestPoint = line.FindClosestPoint(Circle.Center);
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(closestPoint))) return Circle.DistanceSquaredTo(closestPoint);
            return Mathx.Min(NearSegment.DistanceSquaredTo(line), FarSegment.DistanceSquaredTo(line));
        }

        /// <summary>
        /// Decides the branch by the direction to the other circle's center, then takes either the
        /// circle-to-circle distance or the nearer straight edge to that circle.
        /// </summary>
        public readonly float DistanceTo(in Circle circle)
        {
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(circle.Center))) return Circle.DistanceTo(circle);
            return Mathx.Min(NearSegment.DistanceTo(circle), FarSegment.DistanceTo(circle));
        }

        /// <summary>
        /// Squared form of DistanceTo(Circle).
        /// </summary>
        public readonly float DistanceSquaredTo(in Circle circle)
        {
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(circle.Center))) return Circle.DistanceSquaredTo(circle);
            return Mathx.Min(NearSegment.DistanceSquaredTo(circle), FarSegment.DistanceSquaredTo(circle));
        }

        /// <summary>
        /// Orders the pair with CompareTo so that a.DistanceTo(b) and b.DistanceTo(a) run the same
        /// computation with the same roles, giving identical float results whichever sector is the
        /// receiver.
        /// </summary>
        public readonly float DistanceTo(in Sector sector)
        {
            bool isThisLower = CompareTo(sector) <= 0;
            if (isThisLower) return GetMutualDistance(this, sector);
            return GetMutualDistance(sector, this);

            // Clamps s2's center onto s1. If that point lies in an s2 arc direction, the result is
            // s2's circle distance to it; otherwise it is the smaller distance from s1 to s2's two
            // straight edges, using the segment overload above.
            static float GetMutualDistance(in Sector s1, in Sector s2)
            {
                var closestPoint = s1.ClampPoint(s2.Circle.Center);
                if (s2.Arc.Width == Angle.ThreeSixty || s2.Arc.Contains(s2.Circle.Center.DirectionTo(closestPoint))) return s2.Circle.DistanceTo(closestPoint);
                return Mathx.Min(s1.DistanceTo(s2.NearSegment), s1.DistanceTo(s2.FarSegment));
            }
        }

        /// <summary>
        /// Squared counterpart of DistanceTo(Sector), with the same ordering for symmetric results.
        /// </summary>
        public readonly float DistanceSquaredTo(in Sector sector)
        {
            bool isThisLower = CompareTo(sector) <= 0;
            if (isThisLower) return GetMutualDistance(this, sector);
            return GetMutualDistance(sector, this);

            // Same steps as the unsquared helper, with the squared measures throughout.
            static float GetMutualDistance(in Sector s1, in Sector s2)
            {
                var closestPoint = s1.ClampPoint(s2.Circle.Center);
                if (s2.Arc.Width == Angle.ThreeSixty || s2.Arc.Contains(s2.Circle.Center.DirectionTo(closestPoint))) return s2.Circle.DistanceSquaredTo(closestPoint);
                return Mathx.Min(s1.DistanceSquaredTo(s2.NearSegment), s1.DistanceSquaredTo(s2.FarSegment));
            }
        }

        /// <summary>
        /// Clamps the center onto the rectangle to pick the branch. The edge branch asks the
        /// rectangle for its distance to each straight edge.
        /// </summary>
        public readonly float DistanceTo(in Rect rect)
        {
            var closestPoint = rect.ClampPoint(Circle.Center);
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(closestPoint))) return Circle.DistanceTo(closestPoint);
            return Mathx.Min(rect.DistanceTo(NearSegment), rect.DistanceTo(FarSegment));
        }

        /// <summary>
        /// Squared form of DistanceTo(Rect).
        /// </summary>
        public readonly float DistanceSquaredTo(in Rect rect)
        {
            var closestPoint = rect.ClampPoint(Circle.Center);
            if (Arc.Width == Angle.ThreeSixty || Arc.Contains(Circle.Center.DirectionTo(closestPoint))) return Circle.DistanceSquaredTo(closestPoint);
            return Mathx.Min(rect.DistanceSquaredTo(NearSegment), rect.DistanceSquaredTo(FarSegment));
        }

        /// <summary>
        /// Rotated rectangles compute the distance with this sector as their argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in RotRect rr) => rr.DistanceTo(this);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in RotRect rr) => rr.DistanceSquaredTo(this);

        /// <summary>
        /// GetBoundingPoints includes every extreme point of the outline, so the sector is left of
        /// x exactly when all of those points are. The other three side tests work the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IsLeftOf(float x) => GetBoundingPoints().All(p => p.IsLeftOf(x));
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IsRightOf(float x) => GetBoundingPoints().All(p => p.IsRightOf(x));
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IsAbove(float y) => GetBoundingPoints().All(p => p.IsAbove(y));
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IsBelow(float y) => GetBoundingPoints().All(p => p.IsBelow(y));

        /// <summary>
        /// A point in an arc direction is clamped by the circle. Otherwise, the nearest points on
        /// both straight edges are compared by squared distance, which avoids square roots, and the
        /// near edge wins ties.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly Vector2 ClampPoint(in Vector2 point)
        {
            if (Arc.Contains(Circle.Center.DirectionTo(point))) return Circle.ClampPoint(point);
            var nearPoint = NearSegment.FindClosestPoint(point);
            var farPoint = FarSegment.FindClosestPoint(point);
            float nearDist = point.DistanceSquaredTo(nearPoint);
            float farDist = point.DistanceSquaredTo(farPoint);
            if (nearDist <= farDist) return nearPoint;
            return farPoint;
        }

        ///<inheritdoc/>
        public override readonly string ToString() => $"{{{nameof(Circle)}={Circle}, {nameof(Arc)}={Arc}}}";
        ///<inheritdoc/>
        public readonly string ToString(string? format) => $"{{{nameof(Circle)}={Circle.ToString(format)}, {nameof(Arc)}={Arc.ToString(format)}}}";
        ///<inheritdoc/>
        public readonly string ToString(IFormatProvider? provider) => $"{{{nameof(Circle)}={Circle.ToString(provider)}, {nameof(Arc)}={Arc.ToString(provider)}}}";
        ///<inheritdoc/>
        public readonly string ToString(string? format, IFormatProvider? provider) => $"{{{nameof(Circle)}={Circle.ToString(format, provider)}, {nameof(Arc)}={Arc.ToString(format, provider)}}}";

        /// <summary>
        /// Requests for the overlap region with these concrete shape types throw
        /// NotSupportedException.
        /// </summary>
        readonly IShape? IShapeMethods<Circle>.FindIntersection(in Circle s) => throw new NotSupportedException();
        readonly IShape? IShapeMethods<Line>.FindIntersection(in Line s) => throw new NotSupportedException();
        readonly IShape? IShapeMethods<Ray>.FindIntersection(in Ray s) => throw new NotSupportedException();
        readonly IShape? IShapeMethods<Rect>.FindIntersection(in Rect s) => throw new NotSupportedException();
        readonly IShape? IShapeMethods<RotRect>.FindIntersection(in RotRect s) => throw new NotSupportedException();
        readonly IShape? IShapeMethods<Sector>.FindIntersection(in Sector s) => throw new NotSupportedException();
        readonly IShape? IShapeMethods<Segment>.FindIntersection(in Segment s) => throw new NotSupportedException();

        /// <summary>
        /// Explicit interface members from here on forward to this struct's own overloads under the
        /// same names.
        /// </summary>
        bool IShapeMethods<IShape>.Contains(in IShape s) => Contains(s);
        bool IShapeMethods<IShape>.IntersectsWith(in IShape s) => IntersectsWith(s);
        float IShapeMethods<IShape>.DistanceTo(in IShape s) => DistanceTo(s);
        float IShapeMethods<IShape>.DistanceSquaredTo(in IShape s) => DistanceSquaredTo(s);

        bool IShapeMethods<Circle>.Contains(in Circle s) => Contains(s);
        bool IShapeMethods<Circle>.IntersectsWith(in Circle s) => IntersectsWith(s);
        float IShapeMethods<Circle>.DistanceTo(in Circle s) => DistanceTo(s);
        float IShapeMethods<Circle>.DistanceSquaredTo(in Circle s) => DistanceSquaredTo(s);

        bool IShapeMethods<Line>.IntersectsWith(in Line s) => IntersectsWith(s);
        float IShapeMethods<Line>.DistanceTo(in Line s) => DistanceTo(s);
        float IShapeMethods<Line>.DistanceSquaredTo(in Line s) => DistanceSquaredTo(s);

        bool IShapeMethods<Ray>.IntersectsWith(in Ray s) => IntersectsWith(s);
        float IShapeMethods<Ray>.DistanceTo(in Ray s) => DistanceTo(s);
        float IShapeMethods<Ray>.DistanceSquaredTo(in Ray s) => DistanceSquaredTo(s);

        bool IShapeMethods<Rect>.Contains(in Rect s) => Contains(s);
        bool IShapeMethods<Rect>.IntersectsWith(in Rect s) => IntersectsWith(s);
        float IShapeMethods<Rect>.DistanceTo(in Rect s) => DistanceTo(s);
        float IShapeMethods<Rect>.DistanceSquaredTo(in Rect s) => DistanceSquaredTo(s);

        bool IShapeMethods<RotRect>.Contains(in RotRect s) => Contains(s);
        bool IShapeMethods<RotRect>.IntersectsWith(in RotRect s) => IntersectsWith(s);
        float IShapeMethods<RotRect>.DistanceTo(in RotRect s) => DistanceTo(s);
        float IShapeMethods<RotRect>.DistanceSquaredTo(in RotRect s) => DistanceSquaredTo(s);

        bool IShapeMethods<Sector>.Contains(in Sector s) => Contains(s);
        bool IShapeMethods<Sector>.IntersectsWith(in Sector s) => IntersectsWith(s);
        float IShapeMethods<Sector>.DistanceTo(in Sector s) => DistanceTo(s);
        float IShapeMethods<Sector>.DistanceSquaredTo(in Sector s) => DistanceSquaredTo(s);

        bool IShapeMethods<Segment>.Contains(in Segment s) => Contains(s);
        bool IShapeMethods<Segment>.IntersectsWith(in Segment s) => IntersectsWith(s);
        float IShapeMethods<Segment>.DistanceTo(in Segment s) => DistanceTo(s);
        float IShapeMethods<Segment>.DistanceSquaredTo(in Segment s) => DistanceSquaredTo(s);

        bool IShapeMethods<Vector2>.Contains(in Vector2 s) => Contains(s);
        float IShapeMethods<Vector2>.DistanceTo(in Vector2 s) => DistanceTo(s);
        float IShapeMethods<Vector2>.DistanceSquaredTo(in Vector2 s) => DistanceSquaredTo(s);

        /// <inheritdoc cref="IShapeMethods{TShape}.Lerp(in TShape, in TShape, float)"/>
        public static Sector Lerp(in Sector from, in Sector to, float t)
        {
            var circle = Circle.Lerp(from.Circle, to.Circle, t);
            var arc = Arc.Lerp(from.Arc, to.Arc, t);
            return new Sector(circle, arc);
        }

        /// <inheritdoc cref="IShapeMethods{TShape}.EaseIn(in TShape, in TShape, float)"/>
        public static Sector EaseIn(in Sector from, in Sector to, float t)
        {
            var circle = Circle.EaseIn(from.Circle, to.Circle, t);
            var arc = Arc.EaseIn(from.Arc, to.Arc, t);
            return new Sector(circle, arc);
        }

        /// <inheritdoc cref="IShapeMethods{TShape}.EaseOut(in TShape, in TShape, float)"/>
        public static Sector EaseOut(in Sector from, in Sector to, float t)
        {
            var circle = Circle.EaseOut(from.Circle, to.Circle, t);
            var arc = Arc.EaseOut(from.Arc, to.Arc, t);
            return new Sector(circle, arc);
        }

        /// <inheritdoc cref="IShapeMethods{TShape}.EaseInOut(in TShape, in TShape, float)"/>
        public static Sector EaseInOut(in Sector from, in Sector to, float t)
        {
            var circle = Circle.EaseInOut(from.Circle, to.Circle, t);
            var arc = Arc.EaseInOut(from.Arc, to.Arc, t);
            return new Sector(circle, arc);
        }

        /// <summary>
        /// Lazily yields the points that bound the slice: the apex, the two arc endpoints, and the
        /// circle's axis-extreme points in any of the four axis directions the arc contains. For
        /// example, with center (0,0), radius 2 and an arc containing Direction.Left, the point
        /// (-2,0) is added.
        /// </summary>
        private readonly IEnumerable<Vector2> GetBoundingPoints()
        {
            Vector2 C = Circle.Center;
            float r = Circle.Radius;
            yield return C;
            yield return Circle.FindPointAtDirection((float)Arc.NearEdge);
            yield return Circle.FindPointAtDirection((float)Arc.FarEdge);

            //Check edge points

            if (Arc.Contains(Direction.Left))
            {
                yield return new Vector2(C.X - r, C.Y);
            }
            if (Arc.Contains(Direction.Up))
            {
                // Direction.Up maps to a smaller Y here, and Direction.Down to a larger one.
                yield return new Vector2(C.X, C.Y - r);
            }
            if (Arc.Contains(Direction.Right))
            {
                yield return new Vector2(C.X + r, C.Y);
            }
            if (Arc.Contains(Direction.Down))
            {
                yield return new Vector2(C.X, C.Y + r);
            }
        }
    }
}
