namespace Ixmeno.Serialization;

/// <summary>
/// Options for a serialization call. Each Skip flag passes over one kind of serialization method.
/// </summary>
[Flags]
public enum WriteFlags
{
    None = 0,
    SkipCustomSerializer = 1 << 0,
    SkipSelfSerializer = 1 << 1,
    SkipReflectionSerializer = 1 << 2,
    DisablePolymorphism = 1 << 3,
    DontSetObjectSaver = 1 << 4,
    DontTrackMultipleReferences = 1 << 5,
}
