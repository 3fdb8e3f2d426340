using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.Binary;

/// <summary>
/// Reads objects of the types it accepts with the BinarySerializer.
/// </summary>
public interface IBinaryDeserializer : IBaseDeserializer<BinarySerializer, BinaryReader>
{
}
