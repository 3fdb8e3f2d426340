/*
 * Sets every particle's scale in the batch to LocalScale multiplied by the node's uniform world
 * scale. The product is written four particles at a time through a Vector4 view. A float loop
 * covers the remainder.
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
    [SerialDerivedType(TypeName = "SetWorldSpaceScale")]
    internal class ParticleSetWorldSpaceScale : BaseParticleDataUpdater
    {
        /// <summary>
        /// The default of 1 makes the written scale equal the node's world scale alone.
        /// </summary>
        [Serialize(Optional = true)]
        [Editable(Name = "Local Scale")]
        public float LocalScale { get; set; } = 1f;

        [Serialize(Optional = true)]
        [Editable(Name = "Scale (Out, Float)")]
        public ParticleDataID ScaleOut { get; set; } = ParticleDataID.Allocate("scale");

        protected unsafe override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            var node = DataStack.Get<SceneNode>();

            //first convert to world space
            float worldScale = node.WorldUniformScale * LocalScale;
            // All four lanes carry the same scale, so one Vector4 store sets four particles.
            var scale = new Vector4(worldScale, worldScale, worldScale, worldScale);

            // The float offset comes before the Vector4 cast, so the first store lands at particle
            // startIndex.
            var sOut = (Vector4*)((float*)state.GetParticleData(ScaleOut, ParticleDataType.Float) + startIndex);

            //set all particles to scale
            int groups = count / 4;
            // Example: count 9 gives 2 groups (particles 0 to 7), and the tail loop writes
            // particle 8.
            for (int i = 0; i < groups; i++)
            {
                sOut[i] = scale;
            }
            for (int i = groups * 4; i < count; i++)
            {
                *((float*)sOut + i) = worldScale;
            }
        }

        protected override bool AllowMultithreading() => false;
    }
}
