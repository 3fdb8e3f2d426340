using System.Reflection;

namespace Ixmeno.Serialization.Generic;

/// <summary>
/// Reads content into existing objects of the types it accepts through a format-independent reader.
/// </summary>
public interface IGenericContentDeserializer
{
    bool CanReadContent(Type type);
    void ReadContent(GenericSerialReader reader, object? obj, Type type, ProgressTracker? progressTracker, MemberInfo? member);
}
