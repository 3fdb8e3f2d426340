using System.Reflection;

namespace Ixmeno.Serialization.Base;

/// <summary>
/// An object that writes itself with a serializer of type <typeparamref name="TSerializer"/>.
/// </summary>
public interface IBaseSerializable<TSerializer, TDest>
{
    void WriteTo(TSerializer s, TDest dest, ProgressTracker? progressTracker, MemberInfo? member);
}
