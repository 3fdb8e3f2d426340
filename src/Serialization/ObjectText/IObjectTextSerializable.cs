using Ixmeno.ObjectText;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectText;

/// <summary>
/// An object that writes itself with the ObjectTextSerializer.
/// </summary>
public interface IObjectTextSerializable : IBaseSerializable<ObjectTextSerializer, IOTNode>
{
}
