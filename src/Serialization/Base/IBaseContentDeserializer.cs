using System.Reflection;

namespace Ixmeno.Serialization.Base;

/// <summary>
/// Reads content into existing objects of the types it accepts with a serializer of type <typeparamref name="TSerializer"/>.
/// </summary>
public interface IBaseContentDeserializer<TSerializer, TSource>
{
    bool CanReadContent(Type type);
    void ReadContent(TSerializer s, TSource source, object? obj, Type type, ProgressTracker? progressTracker, MemberInfo? member);
}
