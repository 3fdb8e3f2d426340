using System.Reflection;

namespace Ixmeno.Serialization.Generic;

/// <summary>
/// Reads objects of the types it accepts through a format-independent reader.
/// </summary>
public interface IGenericDeserializer
{
    bool CanRead(Type type);
    object? Read(GenericSerialReader reader, Type type, ProgressTracker? progressTracker, MemberInfo? member);
}
