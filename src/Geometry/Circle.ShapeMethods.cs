using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry
{
    public partial struct Circle : IShapeMethods<Circle>, IShapeMethods<Line>, IShapeMethods<Ray>, IShapeMethods<Rect>, IShapeMethods<RotRect>, IShapeMethods<Sector>, IShapeMethods<Segment>, IShapeMethods<Vector2>
    {
        /// <summary>
        /// The point on the edge in the given direction: Center + (cos, sin) · Radius.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly Vector2 FindPointAtDirection(float radians)
        {
            Mathx.SinCos(radians, out float sin, out float cos);
            return new Vector2(Center.X + cos * Radius, Center.Y + sin * Radius);
        }

        /// <summary>
        /// Only a zero-radius circle on the point fits inside a point.
        /// </summary>
        readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 point)
        {
            return Radius == 0f && Center.Equals(in point);
        }

        /// <summary>
        /// The part of the segment inside the circle (the chord, clipped to the segment), or null
        /// when they miss. A tangent gives a zero-length segment.
        /// </summary>
        public readonly Segment? FindIntersection(in Segment segment)
        {
            if (!FindChord(in segment.Point1, in segment.Point2, out float t0, out float t1))
                return null;
            return ClipChord(in segment.Point1, in segment.Point2, t0.Max(0f), t1.Min(1f));
        }

        /// <summary>
        /// The part of the ray inside the circle, or null when they miss.
        /// </summary>
        public readonly Segment? FindIntersection(in Ray ray)
        {
            if (!FindChord(in ray.Point1, in ray.Point2, out float t0, out float t1))
                return null;
            return ClipChord(in ray.Point1, in ray.Point2, t0.Max(0f), t1);
        }

        /// <summary>
        /// The chord the line cuts through the circle, or null when they miss.
        /// </summary>
        public readonly Segment? FindIntersection(in Line line)
        {
            if (!FindChord(in line.Point1, in line.Point2, out float t0, out float t1))
                return null;
            return ClipChord(in line.Point1, in line.Point2, t0, t1);
        }

        /// <summary>
        /// Solves |p1 + t·(p2 − p1) − Center| = Radius for t. Returns false when the line through
        /// the points misses the circle. When the points coincide, the line is that point, and it
        /// meets the circle at t = 0 if the point is inside.
        /// </summary>
        private readonly bool FindChord(in Vector2 p1, in Vector2 p2, out float t0, out float t1)
        {
            float dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            float fx = p1.X - Center.X, fy = p1.Y - Center.Y;
            float a = dx * dx + dy * dy;
            float c = fx * fx + fy * fy - Radius * Radius;
            if (a == 0f)
            {
                t0 = t1 = 0f;
                return c <= 0f;
            }
            float b = 2f * (dx * fx + dy * fy);
            float discriminant = b * b - 4f * a * c;
            if (discriminant < 0f)
            {
                t0 = t1 = 0f;
                return false;
            }
            float root = MathF.Sqrt(discriminant);
            t0 = (-b - root) / (2f * a);
            t1 = (-b + root) / (2f * a);
            return true;
        }

        private static Segment? ClipChord(in Vector2 p1, in Vector2 p2, float from, float to)
        {
            if (from > to)
                return null;
            float dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            return new Segment(new Vector2(p1.X + dx * from, p1.Y + dy * from), new Vector2(p1.X + dx * to, p1.Y + dy * to));
        }

        /// <summary>
        /// The inner step of the smallest-enclosing-circle search: the smallest circle over points
        /// that has both p and q on its edge. It starts as the circle on the diameter pq, and every
        /// point outside it (beyond epsilon) makes it the circle through p, q and that point.
        /// </summary>
        public static Circle FindCircleWithTwoPoints(List<Vector2> points, Vector2 p, Vector2 q, float epsilon)
        {
            var mec = CircleFromTwoPoints(p, q);
            for (int i = 0; i < points.Count; i++)
            {
                var r = points[i];
                if (mec.Center.DistanceSquaredTo(in r) > (mec.Radius + epsilon).Squared())
                {
                    // A point in line with p and q has no circle through all three. It can only lie
                    // outside the diameter circle through rounding, so the circle is kept.
                    mec = CircleFromThreePoints(p, q, r) ?? mec;
                }
            }
            return mec;
        }

        /// <summary>
        /// The time at which a moving point first touches a moving circle, each moving at a constant
        /// velocity. Solves |d + v·t| = Radius with d the point's offset from the centre and v the
        /// relative velocity. A point already inside touches at t = 0. Returns false, with t set to
        /// infinity, when they never touch at t ≥ 0.
        /// </summary>
        public static bool FindCollisionTime(
            in Vector2 point, in Vector2 pointVel,
            in Circle circle, in Vector2 circleVel,
            out float t)
        {
            float dx = point.X - circle.Center.X, dy = point.Y - circle.Center.Y;
            float vx = pointVel.X - circleVel.X, vy = pointVel.Y - circleVel.Y;
            float c = dx * dx + dy * dy - circle.Radius * circle.Radius;
            if (c <= 0f)
            {
                t = 0f;
                return true;
            }
            float a = vx * vx + vy * vy;
            float b = 2f * (dx * vx + dy * vy);
            float discriminant = b * b - 4f * a * c;
            // No relative motion, a miss, or motion away from the circle (b ≥ 0 with the point
            // outside puts both roots behind t = 0).
            if (a == 0f || discriminant < 0f || b >= 0f)
            {
                t = float.PositiveInfinity;
                return false;
            }
            t = (-b - MathF.Sqrt(discriminant)) / (2f * a);
            return true;
        }
    }
}
