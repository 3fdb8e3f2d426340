using System;

namespace Ixmeno.Geometry
{
    public partial struct Sector
    {
        /// <summary>
        /// The circle must fit in this sector's circle, have its centre in the slice, and stay clear
        /// of both radius edges (touching is allowed). Its edge then cannot leave the slice.
        /// </summary>
        public readonly bool Contains(in Circle circle)
        {
            if (!Circle.Contains(circle)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;
            if (!Contains(circle.Center)) return false;
            return NearSegment.DistanceTo(circle.Center) >= circle.Radius && FarSegment.DistanceTo(circle.Center) >= circle.Radius;
        }

        /// <summary>
        /// A rect is contained when it fits in the circle, its corners lie in the slice, and
        /// neither radius edge runs through its inside. Any part of the rect outside the slice
        /// would put the missing wedge, which reaches out to infinity, across one of those edges.
        /// </summary>
        public readonly bool Contains(in Rect rect)
        {
            if (!Circle.Contains(rect)) return false;
            if (Arc.Width == Angle.ThreeSixty) return true;
            if (!Contains(rect.TopLeftCorner) || !Contains(rect.TopRightCorner) ||
                !Contains(rect.BottomLeftCorner) || !Contains(rect.BottomRightCorner)) return false;
            return !CutsThrough(in rect, NearSegment) && !CutsThrough(in rect, FarSegment);

            // The clipped part of the edge runs through the inside exactly when its midpoint is
            // strictly inside; a part lying along the border only touches.
            static bool CutsThrough(in Rect r, Segment edge)
            {
                var part = r.FindIntersection(in edge);
                if (part == null) return false;
                var mid = part.Value.Center;
                return mid.X > r.Left && mid.X < r.Right && mid.Y > r.Top && mid.Y < r.Bottom;
            }
        }

        /// <summary>
        /// The other sector's two radius edges must be contained, its curved edge must stay within
        /// this circle, and its curved edge must not cross this sector's radius edges.
        /// </summary>
        public readonly bool Contains(in Sector sector)
        {
            if (sector.Circle.Radius == 0f) return Contains(sector.Circle.Center);
            if (sector.Arc.Width == Angle.ThreeSixty) return Contains(sector.Circle);
            // The radius edges carry the apex and both ends of the curved edge.
            if (!ContainsEdge(sector.NearSegment) || !ContainsEdge(sector.FarSegment)) return false;

            // Along the curved edge the distance from this centre peaks in the direction pointing
            // away from it; elsewhere the peak is at an end, which was checked above.
            var away = Circle.Center.DirectionTo(sector.Circle.Center);
            if (sector.Arc.Contains(away) &&
                Circle.Center.DistanceTo(sector.Circle.Center) + sector.Circle.Radius > Circle.Radius)
                return false;

            if (Arc.Width == Angle.ThreeSixty) return true;
            // Its ends are inside, so the curved edge can only leave this slice by crossing one of
            // the radius edges, at a point strictly between its own ends.
            return !CurveCrosses(in sector, NearSegment) && !CurveCrosses(in sector, FarSegment);

            static bool CurveCrosses(in Sector s, Segment edge)
            {
                var chord = s.Circle.FindIntersection(in edge);
                if (chord == null) return false;
                return IsInsideCurve(in s, chord.Value.Point1) || IsInsideCurve(in s, chord.Value.Point2);
            }

            // A chord end is a crossing only when it lies on the circle, not at an end of the edge
            // inside it, and strictly within the arc.
            static bool IsInsideCurve(in Sector s, Vector2 p)
            {
                float r = s.Circle.Radius;
                if (MathF.Abs(s.Circle.Center.DistanceTo(p) - r) > r * 1e-4f) return false;
                float offset = (float)s.Arc.NearEdge.PositiveAngleTo(s.Circle.Center.DirectionTo(p));
                return offset > 0f && offset < (float)s.Arc.Width;
            }
        }

        /// <summary>
        /// Whether a straight edge lies in the slice. Both ends must. A slice wider than a half
        /// circle is not convex: an edge then leaves it exactly when it runs through the missing
        /// wedge, entering across one radius edge and leaving across the other.
        /// </summary>
        private readonly bool ContainsEdge(in Segment edge)
        {
            if (!Contains(edge.Point1) || !Contains(edge.Point2)) return false;
            if ((float)Arc.Width <= MathF.PI) return true;
            var near = edge.FindIntersection(NearSegment);
            var far = edge.FindIntersection(FarSegment);
            return near == null || far == null || near.Value.DistanceTo(far.Value) <= Circle.Radius * 1e-5f;
        }

        /// <summary>
        /// Only a zero-radius sector on the point fits inside a point.
        /// </summary>
        readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 point) => Circle.Radius == 0f && Circle.Center.Equals(in point);
    }
}
