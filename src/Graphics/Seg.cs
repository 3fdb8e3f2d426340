/*
 * Defines a single-colour line segment of two vertices that the attribute registers as a LineList
 * primitive of Vertex data with indices 0 and 1, with sequential layout keeping V1 before V2.
 */
using System.Runtime.InteropServices;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// A line segment primitive of one colour.
/// </summary>
[CustomPrimitive(UnderlyingPrimitiveType.LineList, 1, typeof(Vertex), new ushort[] { 0, 1 })]
[StructLayout(LayoutKind.Sequential)]
public struct Seg
{
    public Vertex V1;
    public Vertex V2;

    public Seg(Segment segment, Color color) : this(segment.Point1, segment.Point2, color) { }

    public Seg(Vector2 point1, Vector2 point2, Color color)
    {
        V1 = new Vertex(new Vector3(point1.X, point1.Y, 0), color, default);
        V2 = new Vertex(new Vector3(point2.X, point2.Y, 0), color, default);
    }
}
