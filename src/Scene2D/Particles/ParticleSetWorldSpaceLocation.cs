/*
 * Sets every particle in the batch to one world-space location, found by passing the fixed
 * LocalLocation through the node's world transform. The point is computed once per call, not per
 * particle. Each Vector2 is two floats, so the writes go two particles at a time as a Vector4 that
 * holds the point twice. An odd last particle is written on its own.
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
    [SerialDerivedType(TypeName = "SetWorldSpaceLocation")]
    internal class ParticleSetWorldSpaceLocation : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        [Editable(Name = "Local Location")]
        public Ixmeno.Geometry.Vector2 LocalLocation { get; set; }

        [Serialize(Optional = true)]
        [Editable(Name = "Location (Out, Vector2)")]
        public ParticleDataID LocationOut { get; set; } = ParticleDataID.Allocate("location");

        protected unsafe override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            var node = DataStack.Get<SceneNode>();

            //first translate into world space
            Matrix t = node.WorldTransform;
            var xform = Matrix4x4.Transpose(t);

            var locOut = (Vector2*)state.GetParticleData(LocationOut, ParticleDataType.Vector2) + startIndex;

            //set all particles to worldLoc
            Vector2 worldLoc = Vector2.Transform(LocalLocation, xform);
            // The X, Y, X, Y layout matches two consecutive Vector2 slots in memory, so one
            // Vector4 store fills two particles.
            var val = new Vector4(worldLoc.X, worldLoc.Y, worldLoc.X, worldLoc.Y);

            // Example: count 5 gives 2 groups that fill particles 0 to 3, and the tail loop writes
            // particle 4.
            int groups = count / 2;
            for (int i = 0; i < groups; i++)
            {
                *((Vector4*)locOut + i) = val;
            }
            for (int i = groups * 2; i < count; i++)
            {
                *((Vector2*)locOut + i) = worldLoc;
            }
        }

        protected override bool AllowMultithreading() => false;
    }
}
