using Ixmeno.ObjectBits;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectBits;

/// <summary>
/// An object that writes itself with the ObjectBitsSerializer.
/// </summary>
public interface IObjectBitsSerializable : IBaseSerializable<ObjectBitsSerializer, OBNode>
{
}
