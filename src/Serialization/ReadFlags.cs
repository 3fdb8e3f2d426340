namespace Ixmeno.Serialization;

/// <summary>
/// Options for a deserialization call. Each Skip flag passes over one kind of deserialization method.
/// </summary>
[Flags]
public enum ReadFlags
{
    None = 0,
    SkipCustomDeserializer = 1 << 0,
    SkipConstructorDeserializer = 1 << 1,
    SkipCustomContentDeserializer = 1 << 2,
    SkipSelfContentDeserializer = 1 << 3,
    SkipReflectionDeserializer = 1 << 4,
    /// <summary>
    /// Treats every reflected member as required.
    /// </summary>
    ForceNoOption = 1 << 5,
    DisablePolymorphism = 1 << 6,
    DontSetObjectSaver = 1 << 7,
    DontTrackMultipleReferences = 1 << 8,
}
