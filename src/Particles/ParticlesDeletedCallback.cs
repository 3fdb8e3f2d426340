namespace Ixmeno.Particles;

/// <summary>
/// Called after count particles from startIndex were deleted from the state.
/// </summary>
public delegate void ParticlesDeletedCallback(ParticleSystemState state, int startIndex, int count);
