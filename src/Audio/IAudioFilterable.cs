namespace Ixmeno.Audio;

/// <summary>
/// Something whose sound goes through an optional frequency filter.
/// </summary>
public interface IAudioFilterable
{
    /// <summary>
    /// Gets or sets the filter, or null for none.
    /// </summary>
    FilterParams? Filter { get; set; }
}
