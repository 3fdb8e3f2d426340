using Ixmeno.ObjectText;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectText;

/// <summary>
/// An object that reads its content into itself with the ObjectTextSerializer.
/// </summary>
public interface IObjectTextContentDeserializable : IBaseContentDeserializable<ObjectTextSerializer, IOTNode>
{
}
