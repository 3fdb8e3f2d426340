namespace Ixmeno.Geometry
{
    /// <summary>
    /// The pairwise queries a shape answers against shapes of type <typeparamref name="T"/>.
    /// </summary>
    public interface IShapeMethods<T>
    {
        bool Contains(in T s);
        bool ContainedBy(in T s);
        bool IntersectsWith(in T s);
        /// <summary>
        /// Returns the shape both have in common, or null when they do not meet.
        /// </summary>
        IShape? FindIntersection(in T s);
        float DistanceTo(in T s);
        float DistanceSquaredTo(in T s);
    }
}
