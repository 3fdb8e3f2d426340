using Ixmeno.ObjectBits;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectBits;

/// <summary>
/// Reads objects of the types it accepts with the ObjectBitsSerializer.
/// </summary>
public interface IObjectBitsDeserializer : IBaseDeserializer<ObjectBitsSerializer, OBNode>
{
}
