namespace Ixmeno.Graphics;

/// <summary>
/// The GPU primitive topology that a custom primitive is drawn as.
/// </summary>
public enum UnderlyingPrimitiveType
{
    PointList,
    LineList,
    LineStrip,
    TriangleList,
    TriangleStrip,
}
