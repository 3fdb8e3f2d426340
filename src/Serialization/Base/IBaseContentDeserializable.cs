using System.Reflection;

namespace Ixmeno.Serialization.Base;

/// <summary>
/// An object that reads its content into itself with a serializer of type <typeparamref name="TSerializer"/>.
/// </summary>
public interface IBaseContentDeserializable<TSerializer, TSource>
{
    void ReadContentFrom(TSerializer s, TSource source, ProgressTracker? progressTracker, MemberInfo? member);
}
