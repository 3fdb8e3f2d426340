using System.Reflection;

namespace Ixmeno.Serialization.Base;

/// <summary>
/// Reads objects of the types it accepts with a serializer of type <typeparamref name="TSerializer"/>.
/// </summary>
public interface IBaseDeserializer<TSerializer, TSource>
{
    bool CanRead(Type type);
    object? Read(TSerializer s, TSource source, Type type, ProgressTracker? progressTracker, MemberInfo? member);
}
