namespace Ixmeno.Geometry;

/// <summary>
/// A quarter of the plane around the origin. Y grows downward, so the top quadrants have negative
/// Y.
/// </summary>
public enum Quadrant
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
}
