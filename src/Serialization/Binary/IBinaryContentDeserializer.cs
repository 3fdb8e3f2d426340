using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.Binary;

/// <summary>
/// Reads content into existing objects of the types it accepts with the BinarySerializer.
/// </summary>
public interface IBinaryContentDeserializer : IBaseContentDeserializer<BinarySerializer, BinaryReader>
{
}
