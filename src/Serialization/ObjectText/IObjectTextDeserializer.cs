using Ixmeno.ObjectText;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectText;

/// <summary>
/// Reads objects of the types it accepts with the ObjectTextSerializer.
/// </summary>
public interface IObjectTextDeserializer : IBaseDeserializer<ObjectTextSerializer, IOTNode>
{
}
