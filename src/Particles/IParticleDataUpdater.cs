using Ixmeno.Random;
using Ixmeno.Serialization;

namespace Ixmeno.Particles;

/// <summary>
/// Works on a range of particles' data: as an initializer on new particles, or as an updater on
/// every particle each update. Named in text by the [SerialDerivedType] of each implementation.
/// </summary>
[SerialBaseType]
public interface IParticleDataUpdater
{
    /// <summary>
    /// Whether the range may be split into chunks run on several threads at once.
    /// </summary>
    bool AllowMultithreading { get; }

    /// <summary>
    /// Whether this updater also runs over new particles right after they were initialized.
    /// </summary>
    bool UpdateAfterInit { get; }

    /// <summary>
    /// Updates count particles from startIndex; dt is indexed from startIndex, so dt[0] belongs
    /// to particle startIndex.
    /// </summary>
    void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Rand rand);
}
