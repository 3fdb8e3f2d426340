using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.Binary;

/// <summary>
/// Writes objects of the types it accepts with the BinarySerializer.
/// </summary>
public interface IBinarySerializer : IBaseSerializer<BinarySerializer, BinaryWriter>
{
}
