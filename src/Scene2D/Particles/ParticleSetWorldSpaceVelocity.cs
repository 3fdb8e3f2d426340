/*
 * Sets every particle's velocity in the batch to the fixed LocalVelocity turned into world space
 * by the node's transform. Only the transform's rotation and scale are applied to the vector,
 * because a velocity has no position. The result is stored two particles at a time as a Vector4,
 * and a lone last particle is written separately.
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
    [SerialDerivedType(TypeName = "SetWorldSpaceVelocity")]
    internal class ParticleSetWorldSpaceVelocity : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        [Editable(Name = "Local Velocity")]
        public Ixmeno.Geometry.Vector2 LocalVelocity { get; set; }

        [Serialize(Optional = true)]
        [Editable(Name = "Velocity (Out, Vector2)")]
        public ParticleDataID VelocityOut { get; set; } = ParticleDataID.Allocate("velocity");

        protected unsafe override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            var node = DataStack.Get<SceneNode>();

            //first convert to world space
            Matrix t = node.WorldTransform;
            var xform = Matrix4x4.Transpose(t);
            // TransformNormal ignores translation. For a node at (100, 0) with no rotation or
            // scale, a local velocity of (1, 0) stays (1, 0) instead of becoming (101, 0).
            Vector2 worldVel = Vector2.TransformNormal(LocalVelocity, xform);

            var velOut = (Vector2*)state.GetParticleData(VelocityOut, ParticleDataType.Vector2) + startIndex;

            //set all particles to worldVel
            var val = new Vector4(worldVel.X, worldVel.Y, worldVel.X, worldVel.Y);

            // Example: count 3 gives one group, which fills particles 0 and 1 with the packed X,
            // Y, X, Y value, and the tail writes particle 2.
            int groups = count / 2;
            for (int i = 0; i < groups; i++)
            {
                *((Vector4*)velOut + i) = val;
            }
            for (int i = groups * 2; i < count; i++)
            {
                *((Vector2*)velOut + i) = worldVel;
            }
        }

        protected override bool AllowMultithreading() => false;
    }
}
