using Ixmeno.Developer.Editing;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;

namespace Ixmeno.Geometry
{
    /// <summary>
    /// Represents the union of all shape types.
    /// </summary>
    public interface IShape : IShapeMethods<IShape>
    {
    }
}
