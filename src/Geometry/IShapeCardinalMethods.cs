namespace Ixmeno.Geometry
{
    /// <summary>
    /// Tests whether a shape lies wholly on one side of a vertical or horizontal line. Y grows
    /// downward, so above means smaller Y.
    /// </summary>
    public interface IShapeCardinalMethods
    {
        bool IsLeftOf(float x);
        bool IsRightOf(float x);
        bool IsAbove(float y);
        bool IsBelow(float y);
    }
}
