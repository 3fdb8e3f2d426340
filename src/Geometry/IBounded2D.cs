namespace Ixmeno.Geometry
{
    /// <summary>
    /// Represents anything with an axis-aligned 2D bounding rectangle.
    /// </summary>
    public interface IBounded2D
    {
        Rect BoundingRect { get; }
    }
}
