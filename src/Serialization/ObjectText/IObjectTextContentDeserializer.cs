using Ixmeno.ObjectText;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectText;

/// <summary>
/// Reads content into existing objects of the types it accepts with the ObjectTextSerializer.
/// </summary>
public interface IObjectTextContentDeserializer : IBaseContentDeserializer<ObjectTextSerializer, IOTNode>
{
}
