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
        /// A rect is contained when its four edges are. The part of the circle outside the slice
        /// is a wedge reaching out to infinity, so it cannot fit inside the rect without crossing
        /// one of the edges.
        /// </summary>
        public readonly bool Contains(in Rect rect)
        {
            return Contains(rect.TopEdge) && Contains(rect.RightEdge) && Contains(rect.BottomEdge) && Contains(rect.LeftEdge);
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
            if (!Contains(sector.NearSegment) || !Contains(sector.FarSegment)) return false;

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
        /// Only a zero-radius sector on the point fits inside a point.
        /// </summary>
        readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 point) => Circle.Radius == 0f && Circle.Center.Equals(in point);
    }
}
