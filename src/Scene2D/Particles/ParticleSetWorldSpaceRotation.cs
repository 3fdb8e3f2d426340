/*
 * Sets every particle in the batch to one rotation: LocalRotation plus the node's world rotation,
 * stored as a float. The value is the same for all particles, so it is written four at a time
 * through a Vector4 view, followed by a float loop for the remainder.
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
    [SerialDerivedType(TypeName = "SetWorldSpaceRotation")]
    internal class ParticleSetWorldSpaceRotation : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        [Editable(Name = "Local Rotation")]
        public Direction LocalRotation { get; set; }

        [Serialize(Optional = true)]
        [Editable(Name = "Rotation (Out, Float)")]
        public ParticleDataID RotationOut { get; set; } = ParticleDataID.Allocate("rot");

        protected unsafe override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            var node = DataStack.Get<SceneNode>();

            //first convert to world space
            float worldAngle = (float)(LocalRotation + node.WorldRotation);
            // Every lane holds the same angle, so each Vector4 store sets four particles.
            var angle = new Vector4(worldAngle, worldAngle, worldAngle, worldAngle);

            // The startIndex offset is applied in floats before the Vector4 cast, so writes begin
            // at the batch's first particle.
            var rotOut = (Vector4*)((float*)state.GetParticleData(RotationOut, ParticleDataType.Float) + startIndex);

            //set all particles to the angle
            int groups = count / 4;
            // With count 6, one group writes particles 0 to 3, and the loop below writes 4 and 5.
            for (int i = 0; i < groups; i++)
            {
                rotOut[i] = angle;
            }
            for (int i = groups * 4; i < count; i++)
            {
                *((float*)rotOut + i) = worldAngle;
            }
        }

        protected override bool AllowMultithreading() => false;
    }
}
