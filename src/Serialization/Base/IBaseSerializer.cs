using System.Reflection;

namespace Ixmeno.Serialization.Base;

/// <summary>
/// Writes objects of the types it accepts with a serializer of type <typeparamref name="TSerializer"/>.
/// </summary>
public interface IBaseSerializer<TSerializer, TDest>
{
    bool CanWrite(Type type);
    void Write(TSerializer s, TDest dest, object? obj, Type type, ProgressTracker? progressTracker, MemberInfo? member);
}
