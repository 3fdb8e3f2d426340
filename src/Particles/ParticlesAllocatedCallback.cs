namespace Ixmeno.Particles;

/// <summary>
/// Called after count particles were appended to the state.
/// </summary>
public delegate void ParticlesAllocatedCallback(ParticleSystemState state, int count);
