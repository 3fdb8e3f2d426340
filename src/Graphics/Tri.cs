using System.Runtime.InteropServices;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// A triangle primitive with a colour at each corner.
/// </summary>
[CustomPrimitive(UnderlyingPrimitiveType.TriangleList, 1, typeof(Vertex), new ushort[] { 0, 1, 2 })]
[StructLayout(LayoutKind.Sequential)]
public struct Tri
{
    // Sequential layout keeps V1, V2, V3 in the order that indices 0, 1, 2 draw them.
    public Vertex V1;
    public Vertex V2;
    public Vertex V3;

    // Each corner gets its own colour; all three lie at Z = 0, and the third vertex value is left
    // at its default.
    public Tri(Vector2 point1, Vector2 point2, Vector2 point3, Color color1, Color color2, Color color3)
    {
        V1 = new Vertex(new Vector3(point1.X, point1.Y, 0), color1, default);
        V2 = new Vertex(new Vector3(point2.X, point2.Y, 0), color2, default);
        V3 = new Vertex(new Vector3(point3.X, point3.Y, 0), color3, default);
    }
}
