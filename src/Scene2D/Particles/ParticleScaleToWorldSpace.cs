/*
 * Multiplies each particle's float scale by the scene node's uniform world scale, turning local
 * scales into world scales. Like the rotation updater, it works four floats at a time through a
 * Vector4 view. A plain float loop then finishes the leftover particles.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Particles;
using Ixmeno.Particles.Updaters;
using Ixmeno.Serialization;
using System;
using System.Numerics;

namespace Ixmeno.Scene2D.Particles
{
    [ReflectiveSerialization(Explicit = true)]
    [ReflectiveEditing(Explicit = true)]
    [SerialDerivedType(TypeName = "ScaleToWorldSpace")]
    public class ParticleScaleToWorldSpace : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        [Editable(Name = "Scale (In, Float)")]
        public ParticleDataID ScaleIn { get; set; } = ParticleDataID.Allocate("scale");

        [Serialize(Optional = true)]
        [Editable(Name = "Scale (Out, Float)")]
        public ParticleDataID ScaleOut { get; set; } = ParticleDataID.Allocate("scale");

        protected unsafe override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            var node = DataStack.Get<SceneNode>();

            //first translate into world space (uniform scale)
            float worldScale = node.WorldUniformScale;
            // Putting the same factor in every lane makes one Vector4 multiply scale four
            // particles at once.
            var scale = new Vector4(worldScale, worldScale, worldScale, worldScale);

            // The offset is applied in floats before the Vector4 cast, so the first group starts
            // at particle startIndex.
            var sIn = (Vector4*)((float*)state.GetParticleData(ScaleIn, ParticleDataType.Float) + startIndex);
            var sOut = (Vector4*)((float*)state.GetParticleData(ScaleOut, ParticleDataType.Float) + startIndex);

            // Example: count 7 gives one group (particles 0 to 3), and the tail scales particles
            // 4, 5 and 6.
            int groups = count / 4;
            for (int i = 0; i < groups; i++)
            {
                sOut[i] = sIn[i] * scale;
            }
            for (int i = groups * 4; i < count; i++)
            {
                *((float*)sOut + i) = *((float*)sIn + i) * worldScale;
            }
        }

        protected override bool AllowMultithreading() => false;
    }
}
