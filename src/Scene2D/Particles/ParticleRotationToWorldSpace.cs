/*
 * Adds the scene node's world rotation to each particle's float rotation, so the stored angles
 * become world angles. The batch is processed four floats at a time through a Vector4 view. Any
 * remainder of the count is then handled one float at a time.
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
    [SerialDerivedType(TypeName = "RotationToWorldSpace")]
    public class ParticleRotationToWorldSpace : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        [Editable(Name = "Rotation (In, Float)")]
        public ParticleDataID RotationIn { get; set; } = ParticleDataID.Allocate("rot");

        [Serialize(Optional = true)]
        [Editable(Name = "Rotation (Out, Float)")]
        public ParticleDataID RotationOut { get; set; } = ParticleDataID.Allocate("rot");

        protected unsafe override void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Random.Rand rand)
        {
            var node = DataStack.Get<SceneNode>();

            //first translate into world space
            float worldAngle = (float)node.WorldRotation;
            // Putting the same angle in all four lanes lets one Vector4 add offset four
            // consecutive particles.
            var angle = new Vector4(worldAngle, worldAngle, worldAngle, worldAngle);

            // The float pointer is offset by startIndex before the cast, so the Vector4 view
            // starts exactly at the batch's first particle rather than startIndex groups of four
            // later.
            var rotIn = (Vector4*)((float*)state.GetParticleData(RotationIn, ParticleDataType.Float) + startIndex);
            var rotOut = (Vector4*)((float*)state.GetParticleData(RotationOut, ParticleDataType.Float) + startIndex);

            // Example: count 10 gives 2 groups covering particles 0 to 7, and the tail loop does 8
            // and 9. Count 3 gives no groups, and the tail does all three.
            int groups = count / 4;
            for(int i = 0; i < groups; i++)
            {
                rotOut[i] = rotIn[i] + angle;
            }
            // The tail restarts at groups * 4, the first float the Vector4 loop did not touch.
            for(int i = groups * 4; i < count; i++)
            {
                *((float*)rotOut + i) = *((float*)rotIn + i) + worldAngle;
            }
        }

        protected override bool AllowMultithreading() => false;
    }
}
