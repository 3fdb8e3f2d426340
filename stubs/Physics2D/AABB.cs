// Stand-in for the axis-aligned box type of a 2D physics engine, which is not available here. Only
// what Rect's two conversions use exists: a box built from its centre and size, and its corners.
using System.Numerics;

namespace Ixmeno.Physics2D.Collision;

/// <summary>
/// An axis-aligned box given by its lowest and highest corners.
/// </summary>
public struct AABB
{
    public Vector2 LowerBound;
    public Vector2 UpperBound;

    public AABB(Vector2 center, float width, float height)
    {
        var halfSize = new Vector2(width / 2, height / 2);
        LowerBound = center - halfSize;
        UpperBound = center + halfSize;
    }
}
