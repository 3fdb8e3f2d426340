using Ixmeno.ObjectBits;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectBits;

/// <summary>
/// Reads content into existing objects of the types it accepts with the ObjectBitsSerializer.
/// </summary>
public interface IObjectBitsContentDeserializer : IBaseContentDeserializer<ObjectBitsSerializer, OBNode>
{
}
