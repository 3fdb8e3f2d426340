/*
 * Converts each particle's velocity from the scene node's local space into world space. It reads
 * one Vector2 stream and writes another, by default both "velocity". The node's rotation and scale
 * are applied but its translation is not.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Particles;
using Ixmeno.Particles.Updaters;
using Ixmeno.Serialization;
using System;
using System.Numerics;
using Vector2 = System.Numerics.Vector2;

namespace Ixmeno.Scene2D.Particles
{
    [ReflectiveSerialization(Explicit = true)]
    [ReflectiveEditing(Explicit = true)]
    [SerialDerivedType(TypeName = "VelocityToWorldSpace")]
    public class ParticleVelocityToWorldSpace : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        [Editable(Name = "Velocity (In, Vector2)")]
        public ParticleDataID VelocityIn { get; set; } = ParticleDataID.Allocate("velocity");

        [Serialize(Optional = true)]
        [Editable(Name = "Velocity (Out, Vector2)")]
        public ParticleDataID VelocityOut { get; set; } = ParticleDataID.Allocate("velocity");

        protected unsafe override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            var node = DataStack.Get<SceneNode>();

            //first translate into world space
            Matrix t = node.WorldTransform;
            var xform = Matrix4x4.Transpose(t);

            // Both pointers are offset by startIndex, so index i addresses particle startIndex + i
            // of this batch.
            var velIn = (Vector2*)state.GetParticleData(VelocityIn, ParticleDataType.Vector2) + startIndex;
            var velOut = (Vector2*)state.GetParticleData(VelocityOut, ParticleDataType.Vector2) + startIndex;

            for(int i = 0; i < count; i++)
            {
                // TransformNormal drops the matrix translation, so moving the node does not change
                // particle speeds. Only its rotation and scale do.
                velOut[i] = Vector2.TransformNormal(velIn[i], xform);
            }
        }

        protected override bool AllowMultithreading() => false;
    }
}
