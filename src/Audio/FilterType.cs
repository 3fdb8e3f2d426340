namespace Ixmeno.Audio;

/// <summary>
/// The kind of frequency filter of <see cref="FilterParams"/>.
/// </summary>
public enum FilterType
{
    LowPass,
    LowPassAmplify,
    HighPass,
    HighPassAmplify,
    BandPassAmplify,
    Notch,
}
