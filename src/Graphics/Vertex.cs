using System.Runtime.InteropServices;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// A vertex of the built-in primitives: a position, a colour and a texture coordinate.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Vertex
{
    public Vector3 Location;
    public Color Color;
    public Vector2 TextureUV;

    public Vertex(Vector3 location, Color color, Vector2 textureUV)
    {
        Location = location;
        Color = color;
        TextureUV = textureUV;
    }
}
