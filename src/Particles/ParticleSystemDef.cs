/*
 * Holds the serializable, editable settings that a ParticleSystem reads on each emission, update
 * and draw; one def can be referenced by several systems.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Graphics;
using Ixmeno.Serialization;

namespace Ixmeno.Particles
{
    [ReflectiveSerialization(Explicit = true)]
    [TrackMultipleReferences]
    [ReflectiveEditing(Explicit = true)]
    public class ParticleSystemDef
    {
        /// <summary>
        /// Passed to ParticleSystemState, which rejects values of zero or less.
        /// </summary>
        [Serialize(Optional = true)]
        [Editable]
        public int InitCapacity { get; set; } = 256;

        [Serialize(Optional = true)]
        [Editable]
        public float EmitPerSecond { get; set; } = 0;

        [Serialize(Optional = true, ReadContentOnly = true)]
        [Editable(ElementsPolymorphic = true)]
        public List<IParticleDataUpdater> Initializers { get; private set; } = new List<IParticleDataUpdater>();

        [Serialize(Optional = true, ReadContentOnly = true)]
        [Editable(ElementsPolymorphic = true)]
        public List<IParticleDataUpdater> Updaters { get; private set; } = new List<IParticleDataUpdater>();

        [Serialize(Optional = true)]
        [Editable(Polymorphic = true, Nullable = true)]
        public IParticleRenderer? Renderer { get; set; }

        [Serialize(Optional = true)]
        [Editable(Polymorphic = true, Nullable = true)]
        public IMaterial? Material { get; set; }

        /// <summary>
        /// The count used by ParticleSystem.EmitOneShot when no count is given.
        /// </summary>
        [Serialize(Optional = true)]
        [Editable]
        public int EmitPerOneShot { get; set; } = 0;

        /// <summary>
        /// Copied onto the state before emitting or updating. It decides whether deletions keep
        /// particle order.
        /// </summary>
        [Serialize(Optional = true)]
        [Editable]
        public ParticleDeleteMode DeleteMode { get; set; }

        [Serialize(Optional = true)]
        [Editable]
        public FpsCompensationMode FpsCompensation { get; set; }

        /// <summary>
        /// Multiplies the per-particle delta time in the Uniform and Random FPS compensation modes.
        /// </summary>
        [Serialize(Optional = true)]
        [Editable]
        public float FpsCompensationStrength { get; set; } = 1;

        /// <summary>
        /// Parallel work also requires each updater or renderer to allow multithreading.
        /// </summary>
        [Serialize(Optional = true)]
        [Editable]
        public bool EnableMultithreading { get; set; } = false;
    }
}
