using Ixmeno.Random;
using Ixmeno.Timing;

namespace Ixmeno.Particles;

/// <summary>
/// Something particle emitters can emit into.
/// </summary>
public interface IParticleEmitterTarget
{
    /// <summary>
    /// Gets a random generator that only the calling thread uses.
    /// </summary>
    Rand GetCurrentThreadRand();

    /// <summary>
    /// Emits count particles, running the pre-initializers, the target's own initializers and the
    /// post-initializers on them.
    /// </summary>
    void EmitOneShot(int count, Time dt, List<IParticleDataUpdater>? preInitializers, List<IParticleDataUpdater>? postInitializers, bool useEmissionScale);
}
