using Ixmeno.ObjectBits;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectBits;

/// <summary>
/// Writes objects of the types it accepts with the ObjectBitsSerializer.
/// </summary>
public interface IObjectBitsSerializer : IBaseSerializer<ObjectBitsSerializer, OBNode>
{
}
