/*
 * Describes a reusable emitter and fires one-shot bursts into any IParticleEmitterTarget,
 * attaching its own PreInitializers and PostInitializers to the target's emission. Both overloads
 * apply emissionScale here and round up. They then pass false so the target does not scale the
 * count a second time.
 */
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Performance;
using Ixmeno.Pooling;
using Ixmeno.Random;
using Ixmeno.Serialization;
using Ixmeno.Timing;

namespace Ixmeno.Particles
{
    [ReflectiveSerialization(Explicit = true)]
    [TrackMultipleReferences]
    [ReflectiveEditing(Explicit = true)]
    public class ParticleEmitterDef
    {
        [Serialize(Optional = true)]
        [Editable]
        public float EmitPerSecond { get; set; } = 0;

        [Serialize(Optional = true, ReadContentOnly = true)]
        [Editable(ElementsPolymorphic = true)]
        public List<IParticleDataUpdater> PreInitializers { get; private set; } = new List<IParticleDataUpdater>();

        [Serialize(Optional = true, ReadContentOnly = true)]
        [Editable(ElementsPolymorphic = true)]
        public List<IParticleDataUpdater> PostInitializers { get; private set; } = new List<IParticleDataUpdater>();

        [Serialize(Optional = true)]
        [Editable]
        public Range<int> EmitPerOneShot { get; set; }

        /// <summary>
        /// The count is drawn from the target's per-thread generator between the scaled bounds,
        /// each rounded up. For example, Min 2, Max 5 and scale 1.5 give bounds 3 and 8.
        /// </summary>
        public void EmitOneShot(IParticleEmitterTarget emitTo, Time dt, float emissionScale = 1)
        {
            if (emitTo == null) throw new ArgumentNullException("emitTo");
            var rand = emitTo.GetCurrentThreadRand();
            var count = rand.Int32(
                    (int)Mathx.Ceiling(EmitPerOneShot.Min * emissionScale),
                    (int)Mathx.Ceiling(EmitPerOneShot.Max * emissionScale));
            emitTo.EmitOneShot(count, dt, PreInitializers, PostInitializers, false);
        }

        public void EmitOneShot(IParticleEmitterTarget emitTo, int count, Time dt, float emissionScale = 1)
        {
            if (emitTo == null) throw new ArgumentNullException("emitTo");
            // Rounding up means a count of 3 at scale 0.5 (1.5) still emits 2.
            count = (int)Mathx.Ceiling(count * emissionScale);
            emitTo.EmitOneShot(count, dt, PreInitializers, PostInitializers, false);
        }
    }
}
