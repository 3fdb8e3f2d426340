using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.Binary;

/// <summary>
/// An object that reads its content into itself with the BinarySerializer.
/// </summary>
public interface IBinaryContentDeserializable : IBaseContentDeserializable<BinarySerializer, BinaryReader>
{
}
