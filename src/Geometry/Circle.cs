/*
 * Represents a circle as a mutable value type with a center point and a radius, and answers
 * geometric queries about it: containment, intersection, distance and interpolation. Overloads
 * that take a concrete shape either compute the answer directly or hand the question to that
 * shape's own method. Overloads that take interface-typed shapes route through GeometryHelpers.
 * Equality, ordering and hashing all look at Center first and then Radius. The static builders
 * produce the smallest enclosing circle of a point set with a randomized incremental method, a
 * circle that bounds two circles, and interpolated circles.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.PortableHashing;
using Ixmeno.Pooling;
using Ixmeno.Serialization;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry
{
    [ReflectiveSerialization(Explicit = true), ReflectivePortableHashing(Explicit = true),
        ReflectiveEditing(Explicit = true)]
    public partial struct Circle : IBounded2DShape, IEquatable<Circle>, IComparable, IComparable<Circle>, IFormattable
    {
        [Serialize(InheritMember = true), PortableHash, Editable]
        public Vector2 Center;
        [Serialize(InheritMember = true), PortableHash, Editable]
        public float Radius;

        /// <summary>
        /// A degenerate circle at the origin with zero radius.
        /// </summary>
        public readonly static Circle Zero = new Circle(0, 0, 0);

        public readonly float Area
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return MathF.PI * Radius * Radius;
            }
        }
        public readonly float Perimeter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return MathF.PI * Radius * 2f;
            }
        }

        /// <summary>
        /// The axis-aligned square that encloses the circle, with side length 2 * Radius, centered
        /// on Center.
        /// </summary>
        public readonly Rect BoundingRect
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return new Rect
                {
                    Width = Radius * 2f,
                    Height = Radius * 2f,
                    Center = Center,
                };
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Circle(in Vector2 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Circle(float centerX, float centerY, float radius)
        {
            Center = new Vector2(centerX, centerY);
            Radius = radius;
        }

        public override readonly bool Equals(object obj)
        {
            // Only a boxed Circle can compare equal; any other type, including null, returns
            // false.
            if (obj is Circle c)
                return this.Equals(in c);
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(in Circle circle)
        {
            // Exact float comparison of both fields. Circles that differ only by rounding are
            // unequal.
            return Center.Equals(in circle.Center) && Radius.Equals(circle.Radius);
        }

        bool IEquatable<Circle>.Equals(Circle other)
        {
            return this.Equals(in other);
        }

        readonly int IComparable.CompareTo(object obj)
        {
            // Unboxing throws NullReferenceException when obj is null and InvalidCastException
            // when obj is another type. This method never returns a result for those inputs.
            var other = (Circle)obj;
            return this.CompareTo(in other);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly int CompareTo(in Circle circle)
        {
            // Ordering is lexicographic: Center decides first, and Radius only breaks ties between
            // equal centers.
            var res = Center.CompareTo(in circle.Center);
            if (res == 0)
            {
                return Radius.CompareTo(circle.Radius);
            }
            return res;
        }

        int IComparable<Circle>.CompareTo(Circle other)
        {
            return this.CompareTo(in other);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override readonly int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal circles hash alike. The
            // seed 17 and multiplier 23 spread the two component hashes.
            var hashCode = 17;
            hashCode = hashCode * 23 + Center.GetHashCode();
            hashCode = hashCode * 23 + Radius.GetHashCode();
            return hashCode;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly Circle RotateAround(in Vector2 point, float radians)
        {
            // Only the center moves; a circle looks the same at any rotation about its own center,
            // so Radius is carried over unchanged.
            var c = Center.RotateAround(in point, radians);
            return new Circle(in c, Radius);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly Circle RotateAroundOrigin(float radians)
        {
            var c = Center.RotateAroundOrigin(radians);
            return new Circle(in c, Radius);
        }

        public readonly bool Contains(in IShape s)
        {
            // Interface-typed argument, so the concrete shape type is resolved inside
            // GeometryHelpers rather than here.
            return GeometryHelpers.Contains<Circle>(this, s);
        }

        readonly bool IShapeMethods<I2DShape>.Contains(in I2DShape s)
        {
            return GeometryHelpers.Contains<Circle>(this, s);
        }

        readonly bool IShapeMethods<IBounded2DShape>.Contains(in IBounded2DShape s)
        {
            return GeometryHelpers.Contains<Circle>(this, s);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Contains(in Vector2 point)
        {
            // Compares squared values to avoid a square root. Points exactly on the boundary count
            // as contained.
            return Center.DistanceSquaredTo(in point) <= Radius * Radius;
        }

        readonly bool IShapeMethods<Line>.Contains(in Line s)
        {
            // A line is unbounded, so no finite circle can contain it.
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Contains(in Segment segment)
        {
            // A circle is convex, so holding both endpoints means it holds the whole segment.
            return this.Contains(in segment.Point1) && this.Contains(in segment.Point2);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Contains(in Circle circle)
        {
            // The inner circle fits when its center is no farther than R - r from this center.
            // Example: R=5, r=2, centers 3 apart gives 9 <= 9, so the small circle touches the
            // boundary from inside and counts as contained.
            return this.Radius >= circle.Radius && this.Center.DistanceSquaredTo(in circle.Center) <=
                (this.Radius - circle.Radius).Squared();
        }

        public readonly bool Contains(in Sector sector)
        {
            // The squared distance between the centres. If the sector's apex is outside this
            // circle, the sector cannot be inside.
            var centerDistanceSqr = this.Center.DistanceSquaredTo(in sector.Circle.Center);
            if (centerDistanceSqr > this.Radius.Squared())
                return false;
            // If the sector's whole circle fits inside, every part of the sector fits too.
            if (this.Radius >= sector.Circle.Radius && centerDistanceSqr <=
                ((this.Radius - sector.Circle.Radius).Squared()))
                return true;
            // A full 360-degree sector is its whole circle, which the previous test already
            // rejected.
            if (sector.Arc.Width == Angle.ThreeSixty)
                return false;
            // Both ends of the sector's arc must lie inside. Together with the apex tested above,
            // this covers the straight edges, by convexity.
            var pt = sector.Circle.FindPointAtDirection((float)sector.Arc.NearEdge);
            if (!this.Contains(in pt))
                return false;
            pt = sector.Circle.FindPointAtDirection((float)sector.Arc.FarEdge);
            if (!this.Contains(in pt))
                return false;
            // The point of the sector's circle farthest from this center lies in the direction
            // from this center toward the sector's center. That point is outside, because the
            // whole-circle test failed. If the arc includes that direction, the point belongs to
            // the sector and containment fails. Otherwise the farthest arc points are the two
            // endpoints, which already passed.
            var tempDir = this.Center.DirectionTo(in sector.Circle.Center);
            return !sector.Arc.Contains(tempDir);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Contains(in Rect rect)
        {
            // Each corner is tested in turn, and the test stops at the first corner outside. All
            // four corners inside is enough because both shapes are convex.
            var tempVec = rect.TopLeftCorner;
            if (this.Contains(in tempVec))
            {
                tempVec = rect.TopRightCorner;
                if (this.Contains(in tempVec))
                {
                    tempVec = rect.BottomLeftCorner;
                    if (this.Contains(in tempVec))
                    {
                        tempVec = rect.BottomRightCorner;
                        return this.Contains(in tempVec);
                    }
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Contains(in RotRect rr)
        {
            // An unrotated rectangle skips the trigonometry and uses the plain Rect test.
            if (rr.Rotation == Direction.Zero)
            {
                return this.Contains(in rr.Rect);
            }
            // Location is the pivot of the rotation, so it stays fixed and is tested unrotated.
            // The remaining corners are rotated about it with a single sin/cos pair computed once.
            var location = rr.Location;
            if (!this.Contains(in location))
                return false;
            Mathx.SinCos((float)rr.Rotation, out float sin, out float cos);
            var tempVec = rr.Rect.TopRightCorner;
            tempVec = tempVec.RotateAround(in location, cos, sin);
            if (this.Contains(in tempVec))
            {
                tempVec = rr.Rect.BottomLeftCorner;
                tempVec = tempVec.RotateAround(in location, cos, sin);
                if (this.Contains(in tempVec))
                {
                    tempVec = rr.Rect.BottomRightCorner;
                    tempVec = tempVec.RotateAround(in location, cos, sin);
                    return this.Contains(in tempVec);
                }
            }
            return false;
        }

        readonly bool IShapeMethods<Ray>.Contains(in Ray s)
        {
            // A ray is unbounded, so no finite circle can contain it.
            return false;
        }

        /// <summary>
        /// Each ContainedBy overload asks the other shape whether it contains this circle, so the
        /// containment logic for each pair of shapes lives on the container's side.
        /// </summary>
        readonly bool IShapeMethods<IShape>.ContainedBy(in IShape s)
        {
            return GeometryHelpers.ContainedBy<Circle>(this, s);
        }
        bool IShapeMethods<I2DShape>.ContainedBy(in I2DShape s)
        {
            return GeometryHelpers.ContainedBy<Circle>(this, s);
        }
        bool IShapeMethods<IBounded2DShape>.ContainedBy(in IBounded2DShape s)
        {
            return GeometryHelpers.ContainedBy<Circle>(this, s);
        }
        readonly bool IShapeMethods<Circle>.ContainedBy(in Circle circle)
        {
            return circle.Contains(in this);
        }
        readonly bool IShapeMethods<Line>.ContainedBy(in Line line)
        {
            return line.Contains(in this);
        }
        readonly bool IShapeMethods<Ray>.ContainedBy(in Ray ray)
        {
            return ray.Contains(in this);
        }
        readonly bool IShapeMethods<Rect>.ContainedBy(in Rect rect)
        {
            return rect.Contains(in this);
        }
        readonly bool IShapeMethods<RotRect>.ContainedBy(in RotRect rr)
        {
            return rr.Contains(in this);
        }
        readonly bool IShapeMethods<Sector>.ContainedBy(in Sector sector)
        {
            return sector.Contains(in this);
        }
        readonly bool IShapeMethods<Segment>.ContainedBy(in Segment segment)
        {
            return segment.Contains(in this);
        }

        public readonly bool IntersectsWith(in IShape s)
        {
            return GeometryHelpers.IntersectsWith<Circle>(this, s);
        }

        readonly bool IShapeMethods<I2DShape>.IntersectsWith(in I2DShape s)
        {
            return GeometryHelpers.IntersectsWith<Circle>(this, s);
        }
        readonly bool IShapeMethods<IBounded2DShape>.IntersectsWith(in IBounded2DShape s)
        {
            return GeometryHelpers.IntersectsWith<Circle>(this, s);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IntersectsWith(in Segment segment)
        {
            // The segment's nearest point to the center lies within Radius. Tangency counts as
            // intersecting.
            return segment.DistanceSquaredTo(in Center) <= Radius.Squared();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IntersectsWith(in Ray ray)
        {
            return ray.DistanceSquaredTo(in Center) <= Radius.Squared();
        }

        public readonly bool IntersectsWith(in Line line)
        {
            return line.DistanceSquaredTo(in Center) <= Radius.Squared();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IntersectsWith(in Circle circle)
        {
            // The circles overlap or touch when the centers are no farther apart than the sum of
            // the radii. Example: radii 2 and 3 with centers 5 apart gives 25 <= 25, which is
            // true.
            return Center.DistanceSquaredTo(in circle.Center) <= (Radius + circle.Radius).Squared();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IntersectsWith(in Sector sector)
        {
            return sector.IntersectsWith(in this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IntersectsWith(in Rect rect)
        {
            return rect.IntersectsWith(in this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IntersectsWith(in RotRect rr)
        {
            return rr.IntersectsWith(in this);
        }

        readonly bool IShapeMethods<Vector2>.IntersectsWith(in Vector2 s)
        {
            // A point intersects the circle exactly when the circle contains it, boundary
            // included.
            return this.Contains(in s);
        }

        public readonly IShape FindIntersection(in IShape s)
        {
            return GeometryHelpers.FindIntersection<Circle>(this, s);
        }
        /// <summary>
        /// These pairs throw NotSupportedException instead of returning a shape.
        /// </summary>
        readonly IShape IShapeMethods<Circle>.FindIntersection(in Circle s)
        {
            throw new NotSupportedException();
        }
        IShape IShapeMethods<I2DShape>.FindIntersection(in I2DShape s)
        {
            return GeometryHelpers.FindIntersection<Circle>(this, s);
        }
        IShape IShapeMethods<IBounded2DShape>.FindIntersection(in IBounded2DShape s)
        {
            return GeometryHelpers.FindIntersection<Circle>(this, s);
        }
        readonly IShape IShapeMethods<Vector2>.FindIntersection(in Vector2 point)
        {
            // The intersection with a point is the point itself, boxed as IShape, or null when it
            // lies outside.
            if (!this.Contains(in point))
                return null;
            return point;
        }
        readonly IShape IShapeMethods<Rect>.FindIntersection(in Rect s)
        {
            throw new NotSupportedException();
        }
        readonly IShape IShapeMethods<Segment>.FindIntersection(in Segment s)
        {
            return FindIntersection(in s);
        }
        readonly IShape IShapeMethods<Ray>.FindIntersection(in Ray s)
        {
            return FindIntersection(in s);
        }
        readonly IShape IShapeMethods<Line>.FindIntersection(in Line s)
        {
            return FindIntersection(s);
        }
        readonly IShape IShapeMethods<RotRect>.FindIntersection(in RotRect s)
        {
            throw new NotSupportedException();
        }
        readonly IShape IShapeMethods<Sector>.FindIntersection(in Sector s)
        {
            throw new NotSupportedException();
        }

        public readonly float DistanceTo(in IShape s)
        {
            return GeometryHelpers.DistanceTo<Circle>(this, s);
        }
        float IShapeMethods<I2DShape>.DistanceTo(in I2DShape s)
        {
            return GeometryHelpers.DistanceTo<Circle>(this, s);
        }
        float IShapeMethods<IBounded2DShape>.DistanceTo(in IBounded2DShape s)
        {
            return GeometryHelpers.DistanceTo<Circle>(this, s);
        }

        public readonly float DistanceSquaredTo(in IShape s)
        {
            return GeometryHelpers.DistanceSquaredTo<Circle>(this, s);
        }
        float IShapeMethods<I2DShape>.DistanceSquaredTo(in I2DShape s)
        {
            return GeometryHelpers.DistanceSquaredTo<Circle>(this, s);
        }
        float IShapeMethods<IBounded2DShape>.DistanceSquaredTo(in IBounded2DShape s)
        {
            return GeometryHelpers.DistanceSquaredTo<Circle>(this, s);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in Vector2 point)
        {
            // Distance from the boundary, clamped to 0 for points inside. Example: center (0,0),
            // radius 2, point (3,4) gives 5 - 2 = 3.
            return (Center.DistanceTo(in point) - Radius).Max(0);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in Vector2 point)
        {
            // Squares the clamped boundary distance, so unlike Contains this path needs a square
            // root.
            return DistanceTo(in point).Squared();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in Segment seg)
        {
            // The segment's distance to the center, minus the radius, clamped at 0 once the
            // segment reaches the circle.
            return (seg.DistanceTo(in Center) - Radius).Max(0);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in Segment seg)
        {
            return DistanceTo(in seg).Squared();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in Ray ray)
        {
            return (ray.DistanceTo(in Center) - Radius).Max(0);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in Ray ray)
        {
            return DistanceTo(in ray).Squared();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in Line line)
        {
            return (line.DistanceTo(in Center) - Radius).Max(0);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in Line line)
        {
            return DistanceTo(in line).Squared();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in Circle circle)
        {
            // The gap between the two boundaries, clamped at 0 when they overlap. Example: centers
            // 10 apart with radii 2 and 3 gives 5.
            return (Center.DistanceTo(in circle.Center) - Radius - circle.Radius).Max(0);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in Circle circle)
        {
            return DistanceTo(in circle).Squared();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in Sector sector)
        {
            return sector.DistanceTo(in this);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in Sector sector)
        {
            return sector.DistanceSquaredTo(in this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in Rect rect)
        {
            return rect.DistanceTo(in this);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in Rect rect)
        {
            return rect.DistanceSquaredTo(in this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceTo(in RotRect rr)
        {
            return rr.DistanceTo(in this);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly float DistanceSquaredTo(in RotRect rr)
        {
            return rr.DistanceSquaredTo(in this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IsLeftOf(float x)
        {
            // True when the circle's largest X lies strictly below x. A circle touching the line
            // tests false here and in IsRightOf.
            return Center.X + Radius < x;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IsRightOf(float x)
        {
            return Center.X - Radius > x;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IsAbove(float y)
        {
            // True when the circle's largest Y is less than y. Together with IsBelow, this treats
            // smaller Y as higher.
            return Center.Y + Radius < y;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IsBelow(float y)
        {
            return Center.Y - Radius > y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly Vector2 ClampPoint(in Vector2 point)
        {
            // A point outside is moved onto the boundary in the direction from the center toward
            // that point. A point inside or on the boundary is returned as it is.
            if (!Contains(in point))
                return FindPointAtDirection((float)Center.DirectionTo(in point));
            return point;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly Circle Inflate(float amount)
        {
            // The new radius is not clamped, so a negative amount larger than Radius yields a
            // negative radius.
            return new Circle(in Center, Radius + amount);
        }

        public static Circle? BoundPoints(params Vector2[] points)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }
            // Uses the same default tolerance as the IEnumerable overload.
            return BoundPoints(points, 0.0001f);
        }

        public static Circle? BoundPoints(IEnumerable<Vector2> points, float epsilon = 0.0001f)
        {
            // Builds the smallest circle over curPoints with p forced onto its boundary. It starts
            // as a zero-radius circle at p and grows whenever an earlier point falls outside.
            static Circle findCircle(List<Vector2> curPoints, Vector2 p, float eps)
            {
                var mec = new Circle(in p, 0);

                for (int i = 0; i < curPoints.Count; i++)
                {
                    var p2 = curPoints[i];
                    if (!withinEps(in mec, p2, eps))
                    {
                        // A zero radius means every point so far sits at p, so the new circle is
                        // the one whose diameter is p to p2. Otherwise both p and p2 must lie on
                        // the boundary, and the earlier prefix decides the rest.
                        if (mec.Radius.Equals(0))
                        {
                            mec = CircleFromTwoPoints(p, p2);
                        }
                        else
                        {
                            mec = FindCircleWithTwoPoints(curPoints.GetRange(0, i + 1), p, p2, eps);
                        }
                    }
                }

                return mec;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            static bool withinEps(in Circle c, Vector2 point, float eps)
            {
                // The epsilon widens the radius so that points lying on the boundary, give or take
                // rounding, do not force another rebuild.
                return c.Center.DistanceSquaredTo(in point) <= (c.Radius + eps).Squared();
            }

            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }

            // The input is copied into a pooled list so it can be shuffled without touching the
            // caller's sequence. The using statement returns the list when the method exits.
            using var tempPoints = TempList<Vector2>.Alloc();
            tempPoints.AddRange(points);

            using (var rand = TempFastRand.Alloc())
            {
                // A random order keeps the expected number of circle rebuilds low. Without it,
                // adversarially ordered input makes the incremental method much slower.
                rand.RandomizeOrder(tempPoints);
            }

            // Stays null for an empty sequence, which is what the method then returns.
            Circle? mec = null;

            for (int i = 0; i < tempPoints.Count; i++)
            {
                var p = tempPoints[i];
                if (!mec.HasValue || !withinEps(mec.Value, p, epsilon))
                {
                    // p lies outside the circle of the earlier points, so the new minimal circle
                    // must pass through p. The prefix passed in includes p itself at index i.
                    mec = findCircle(tempPoints.GetRange(0, i + 1), p, epsilon);
                }
            }

            return mec;
        }

        public static Circle BoundCircles(Circle c1, Circle c2)
        {
            // After the swap, c1 is never larger than c2.
            if (c1.Radius > c2.Radius)
                Util.Swap(ref c1, ref c2);

            // This also covers concentric circles, so diff is nonzero whenever the division below
            // is reached.
            if (c2.Contains(in c1))
                return c2;

            var diff = c1.Center.DistanceTo(in c2.Center);
            // The enclosing diameter spans from the far side of c1 to the far side of c2. Example:
            // c1 at (0,0) with radius 1 and c2 at (4,0) with radius 2 give d=4, rad=3.5,
            // lerpAmount=0.625 and center (2.5,0), which covers -1 to 6.
            var rad = (diff + c1.Radius + c2.Radius) / 2f;
            var lerpAmount = .5f + ((c2.Radius - c1.Radius) / (2f * diff));
            var lerpVec = Vector2.Lerp(in c1.Center, in c2.Center, lerpAmount);
            return new Circle(in lerpVec, rad);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Circle Lerp(in Circle from, in Circle to, float t)
        {
            // t is clamped to [0,1], so this never extrapolates past either endpoint. The Ease
            // variants below pass t through unclamped.
            t = t.Min(1).Max(0);
            var v = new Vector2(
                from.Center.X + ((to.Center.X - from.Center.X) * t),
                from.Center.Y + ((to.Center.Y - from.Center.Y) * t));
            return new Circle(in v, from.Radius + ((to.Radius - from.Radius) * t));
        }

        public static Circle EaseIn(in Circle from, in Circle to, float t)
        {
            return new Circle
            (
                Vector2.EaseIn(in from.Center, in to.Center, t),
                Mathx.EaseIn(from.Radius, to.Radius, t)
            );
        }

        public static Circle EaseOut(in Circle from, in Circle to, float t)
        {
            return new Circle
            (
                Vector2.EaseOut(in from.Center, in to.Center, t),
                Mathx.EaseOut(from.Radius, to.Radius, t)
            );
        }

        public static Circle EaseInOut(in Circle from, in Circle to, float t)
        {
            return new Circle
            (
                Vector2.EaseInOut(in from.Center, in to.Center, t),
                Mathx.EaseInOut(from.Radius, to.Radius, t)
            );
        }

        internal static Circle CircleFromTwoPoints(Vector2 a, Vector2 b)
        {
            // The two points are ends of a diameter: the center is their midpoint and the radius
            // is half their distance.
            return new Circle(new Vector2((a.X + b.X) / 2f, (a.Y + b.Y) / 2f), a.DistanceTo(in b) / 2f);
        }

        internal static Circle? CircleFromThreePoints(Vector2 a, Vector2 b, Vector2 c)
        {
            // The bracketed sum is twice the signed area of triangle abc, and it is zero exactly
            // when the points are collinear. In that case no circle passes through all three, and
            // the method returns null.
            var denominator = (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y)) * 2;
            if (denominator.Equals(0))
            {
                return null;
            }
            else
            {
                // The circumcenter formula from the points' squared lengths. Example: a=(0,0),
                // b=(2,0), c=(0,2) gives denominator 8, ux=8/8=1 and uy=8/8=1, so the center is
                // (1,1) and the radius is sqrt(2).
                var ux = (a.LengthSquared * (b.Y - c.Y) + b.LengthSquared * (c.Y - a.Y) + c.LengthSquared * (a.Y - b.Y)) / denominator;
                var uy = (a.LengthSquared * (c.X - b.X) + b.LengthSquared * (a.X - c.X) + c.LengthSquared * (b.X - a.X)) / denominator;
                var v = new Vector2(ux, uy);
                return new Circle(v, v.DistanceTo(in a));
            }
        }
        public static bool FindCollisionTime(
            in Circle c1, in Vector2 c1Vel,
            in Circle c2, in Vector2 c2Vel,
            out float t)
        {
            // Inflating c2 by c1's radius reduces the question to when c1's center point first
            // reaches the enlarged circle. The two circles touch exactly when that happens.
            var temp = new Circle(c2.Center, c1.Radius + c2.Radius);
            return FindCollisionTime(in c1.Center, in c1Vel, in temp, in c2Vel, out t);
        }
        public readonly string ToString(string format)
        {
            // The format is applied to both the center and the radius, and the output is wrapped
            // in literal braces.
            return "{" + $"Center={Center.ToString(format)}, Radius={Radius.ToString(format)}" + "}";
        }
        public readonly string ToString(IFormatProvider provider)
        {
            return "{" + $"Center={Center.ToString(provider)}, Radius={Radius.ToString(provider)}" + "}";
        }
        public readonly string ToString(string format, IFormatProvider formatProvider)
        {
            return "{" + $"Center={Center.ToString(format, formatProvider)}, Radius={Radius.ToString(format, formatProvider)}" + "}";
        }
        public override readonly string ToString()
        {
            // The doubled braces in the interpolated string produce the literal braces around the
            // output.
            return $"{{Center={Center}, Radius={Radius}}}";
        }
    }
}
