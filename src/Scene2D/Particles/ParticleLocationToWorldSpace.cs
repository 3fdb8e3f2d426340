/*
 * Converts each particle's 2D location from the emitting scene node's local space into world
 * space. It reads one Vector2 data stream and writes another, and by default both are the same
 * "location" stream. The node is read from DataStack, which SceneParticleEmitter fills for the
 * duration of each emit and update call.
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
    [SerialDerivedType(TypeName = "LocationToWorldSpace")]
    public class ParticleLocationToWorldSpace : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        [Editable(Name = "Location (In, Vector2)")]
        public ParticleDataID LocationIn { get; set; } = ParticleDataID.Allocate("location");

        [Serialize(Optional = true)]
        [Editable(Name = "Location (Out, Vector2)")]
        public ParticleDataID LocationOut { get; set; } = ParticleDataID.Allocate("location");

        protected unsafe override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            var node = DataStack.Get<SceneNode>();

            //first translate into world space
            Matrix t = node.WorldTransform;
            // Vector2.Transform applies the whole matrix, including its translation, so particles
            // are moved with the node as well as rotated and scaled.
            var xform = Matrix4x4.Transpose(t);

            // Both pointers are offset by startIndex, so index i addresses particle startIndex + i
            // of this batch.
            var locIn = (Vector2*)state.GetParticleData(LocationIn, ParticleDataType.Vector2) + startIndex;
            var locOut = (Vector2*)state.GetParticleData(LocationOut, ParticleDataType.Vector2) + startIndex;

            for(int i = 0; i < count; i++)
            {
                locOut[i] = Vector2.Transform(locIn[i], xform);
            }
        }

        protected override bool AllowMultithreading() => false;
    }
}
