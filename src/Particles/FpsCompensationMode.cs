namespace Ixmeno.Particles;

/// <summary>
/// How particles emitted in one frame are aged, so that a burst does not move as one clump.
/// </summary>
public enum FpsCompensationMode
{
    /// <summary>New particles all start at their emission state.</summary>
    None,
    /// <summary>New particles are aged by fractions of the frame spread evenly over the burst.</summary>
    Uniform,
    /// <summary>New particles are aged by random fractions of the frame.</summary>
    Random,
}
