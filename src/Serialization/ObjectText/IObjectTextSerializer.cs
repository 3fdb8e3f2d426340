using Ixmeno.ObjectText;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectText;

/// <summary>
/// Writes objects of the types it accepts with the ObjectTextSerializer.
/// </summary>
public interface IObjectTextSerializer : IBaseSerializer<ObjectTextSerializer, IOTNode>
{
}
