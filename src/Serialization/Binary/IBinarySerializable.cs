using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.Binary;

/// <summary>
/// An object that writes itself with the BinarySerializer.
/// </summary>
public interface IBinarySerializable : IBaseSerializable<BinarySerializer, BinaryWriter>
{
}
