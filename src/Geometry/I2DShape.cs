using Ixmeno.Developer.Editing;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;

namespace Ixmeno.Geometry
{
    /// <summary>
    /// Represents the union of all shape types which are constrained to a 2D plane.
    /// </summary>
    public interface I2DShape : IShape, IShapeMethods<I2DShape>, IShapeMethods<IShape>
    {
    }
}
