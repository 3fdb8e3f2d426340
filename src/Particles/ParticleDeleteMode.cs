namespace Ixmeno.Particles;

/// <summary>
/// How deleted particles are taken out of the data arrays.
/// </summary>
public enum ParticleDeleteMode
{
    /// <summary>The gap is filled from the end of the arrays, which reorders particles.</summary>
    Fast,
    /// <summary>Everything after the gap moves down, which keeps the order.</summary>
    KeepOrder,
}
