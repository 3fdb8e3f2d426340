namespace Ixmeno.Audio;

/// <summary>
/// Whether a sound is decoded into memory when loaded or streamed from its file while it plays.
/// </summary>
public enum StreamingMode
{
    /// <summary>The whole sound is decoded when loaded.</summary>
    Off,
    /// <summary>The sound is streamed while it plays.</summary>
    On,
    /// <summary>The audio manager chooses, for example by the sound's length.</summary>
    Auto,
}
