using Ixmeno.ObjectBits;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectBits;

/// <summary>
/// An object that reads its content into itself with the ObjectBitsSerializer.
/// </summary>
public interface IObjectBitsContentDeserializable : IBaseContentDeserializable<ObjectBitsSerializer, OBNode>
{
}
