using Ixmeno.Developer.Editing;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;

namespace Ixmeno.Geometry
{
    /// <summary>
    /// Represents the union of 2D shapes with bounds.
    /// </summary>
    public interface IBounded2DShape : I2DShape, IShape, IShapeMethods<IBounded2DShape>, IShapeMethods<I2DShape>, IShapeMethods<IShape>, IShapeMethods<Rect>, IShapeCardinalMethods, IBounded2D
    {
    }
}
