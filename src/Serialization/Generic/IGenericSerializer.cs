using System.Reflection;

namespace Ixmeno.Serialization.Generic;

/// <summary>
/// Writes objects of the types it accepts through a format-independent writer.
/// </summary>
public interface IGenericSerializer
{
    bool CanWrite(Type type);
    void Write(GenericSerialWriter writer, object? obj, Type type, ProgressTracker? progressTracker, MemberInfo? member);
}
