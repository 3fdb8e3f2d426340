using System.Reflection;

namespace Ixmeno.Serialization.Generic;

/// <summary>
/// An object that reads its content into itself through a format-independent reader.
/// </summary>
public interface IGenericContentDeserializable
{
    void ReadContentFrom(GenericSerialReader reader, ProgressTracker? progressTracker, MemberInfo? member);
}
