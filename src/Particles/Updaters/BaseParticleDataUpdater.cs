/*
 * Base for particle updaters that adds a display name, an Enabled switch and the UpdateAfterInit
 * flag, and routes the interface calls to protected members that subclasses override.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Serialization;

namespace Ixmeno.Particles.Updaters
{
    [ReflectiveSerialization(Explicit = true)]
    [ReflectiveEditing(Explicit = true)]
    public abstract class BaseParticleDataUpdater : IParticleDataUpdater
    {
        [Serialize(Optional = true)]
        [Editable(MultiLine = false)]
        public string Name { get; set; } = "";

        [Serialize(Optional = true)]
        [Editable]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// When false, the updater is skipped in the emission pass that runs without FPS
        /// compensation.
        /// </summary>
        [Serialize(Optional = true)]
        [Editable]
        public bool UpdateAfterInit { get; set; } = false;

        public override string ToString()
        {
            // An empty name falls back to the runtime type name.
            if (string.IsNullOrEmpty(Name)) return GetType().Name;
            else return Name;
        }

        bool IParticleDataUpdater.AllowMultithreading => AllowMultithreading();

        /// <summary>
        /// Subclasses return false so the system calls them once over the whole range on one
        /// thread.
        /// </summary>
        protected virtual bool AllowMultithreading() => true;

        /// <summary>
        /// A disabled updater skips the call entirely, including in parallel chunks.
        /// </summary>
        void IParticleDataUpdater.UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            if (Enabled) UpdateParticles(state, in dt, startIndex, count, rand);
        }

        protected abstract void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt,
            int startIndex, int count, Random.Rand rand);

    }
}
