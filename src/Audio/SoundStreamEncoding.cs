namespace Ixmeno.Audio;

/// <summary>
/// The sample format of a <see cref="SoundStream"/>.
/// </summary>
public enum SoundStreamEncoding
{
    /// <summary>Signed integer samples (8-bit samples are unsigned).</summary>
    Pcm,
    /// <summary>IEEE floating point samples.</summary>
    Float,
}
