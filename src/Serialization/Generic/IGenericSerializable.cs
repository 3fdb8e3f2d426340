using System.Reflection;

namespace Ixmeno.Serialization.Generic;

/// <summary>
/// An object that writes itself through a format-independent writer.
/// </summary>
public interface IGenericSerializable
{
    void WriteTo(GenericSerialWriter writer, ProgressTracker? progressTracker, MemberInfo? member);
}
