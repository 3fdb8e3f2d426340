using System.Runtime.InteropServices;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// A textured quadrilateral drawn as two triangles: V1 top-left, V2 top-right, V3 bottom-left,
/// V4 bottom-right.
/// </summary>
[CustomPrimitive(UnderlyingPrimitiveType.TriangleList, 2, typeof(Vertex), new ushort[] { 0, 1, 2, 2, 1, 3 })]
[StructLayout(LayoutKind.Sequential)]
public struct Quad
{
    public Vertex V1;
    public Vertex V2;
    public Vertex V3;
    public Vertex V4;

    /// <summary>
    /// Gets the UV rectangle covering the whole texture.
    /// </summary>
    public static Rect DefaultUVRect => new Rect(0, 0, 1, 1);

    /// <summary>
    /// Creates a white quad over the rectangle, showing the whole texture.
    /// </summary>
    public Quad(Rect rect) : this(rect, Color.White) { }

    /// <summary>
    /// Creates a quad of one colour over the rectangle, showing the whole texture.
    /// </summary>
    public Quad(Rect rect, Color color)
    {
        V1 = new Vertex(new Vector3(rect.Left, rect.Top, 0), color, default);
        V2 = new Vertex(new Vector3(rect.Right, rect.Top, 0), color, default);
        V3 = new Vertex(new Vector3(rect.Left, rect.Bottom, 0), color, default);
        V4 = new Vertex(new Vector3(rect.Right, rect.Bottom, 0), color, default);
        SetUVs(DefaultUVRect);
    }

    /// <summary>
    /// Creates a quad of one colour over the rotated rectangle (turned about its top-left corner),
    /// showing the whole texture.
    /// </summary>
    public Quad(RotRect rect, Color color)
    {
        float cos = MathF.Cos((float)rect.Rotation), sin = MathF.Sin((float)rect.Rotation);
        Vector2 origin = rect.Rect.Location;
        float w = rect.Rect.Width, h = rect.Rect.Height;
        V1 = new Vertex(new Vector3(origin.X, origin.Y, 0), color, default);
        V2 = new Vertex(new Vector3(origin.X + (w * cos), origin.Y + (w * sin), 0), color, default);
        V3 = new Vertex(new Vector3(origin.X - (h * sin), origin.Y + (h * cos), 0), color, default);
        V4 = new Vertex(new Vector3(origin.X + (w * cos) - (h * sin), origin.Y + (w * sin) + (h * cos), 0), color, default);
        SetUVs(DefaultUVRect);
    }

    /// <summary>
    /// Maps the UV rectangle onto the corners.
    /// </summary>
    public void SetUVs(Rect uvRect)
    {
        V1.TextureUV = new Vector2(uvRect.Left, uvRect.Top);
        V2.TextureUV = new Vector2(uvRect.Right, uvRect.Top);
        V3.TextureUV = new Vector2(uvRect.Left, uvRect.Bottom);
        V4.TextureUV = new Vector2(uvRect.Right, uvRect.Bottom);
    }

    /// <summary>
    /// Places the corners on the rectangle turned by rotation radians about its centre. The
    /// vertices keep their Z, colours and UVs.
    /// </summary>
    public void SetPosition(Rect rect, float rotation)
    {
        float cos = MathF.Cos(rotation), sin = MathF.Sin(rotation);
        Vector2 center = rect.Center;
        float hw = rect.Width / 2f, hh = rect.Height / 2f;
        SetCorner(ref V1, center, -hw, -hh, cos, sin);
        SetCorner(ref V2, center, hw, -hh, cos, sin);
        SetCorner(ref V3, center, -hw, hh, cos, sin);
        SetCorner(ref V4, center, hw, hh, cos, sin);
    }

    private static void SetCorner(ref Vertex v, Vector2 center, float dx, float dy, float cos, float sin)
    {
        v.Location.X = center.X + (dx * cos) - (dy * sin);
        v.Location.Y = center.Y + (dx * sin) + (dy * cos);
    }
}
