/*
 * Scene component that owns a ParticleEmitter, passes its definition, target and emission scale
 * straight through, and drives it from the scene's update. Each call into the emitter is wrapped
 * in a DataStack frame holding this component's node. World-space particle updaters read that node
 * during the call. The frame is popped when the using scope ends, so it does not outlive the call.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Particles;
using Ixmeno.Serialization;
using Ixmeno.Timing;
using System;
using System.Numerics;

namespace Ixmeno.Scene2D.Particles
{
    public class SceneParticleEmitter : SceneComponent
    {
        private readonly ParticleEmitter _pe;

        public ParticleEmitterDef Def
        {
            get => _pe.Def;
            set => _pe.Def = value;
        }

        public IParticleEmitterTarget EmitsTo
        {
            get => _pe.EmitsTo;
            set => _pe.EmitsTo = value;
        }

        public float EmissionScale
        {
            get => _pe.EmissionScale;
            set => _pe.EmissionScale = value;
        }

        /// <summary>
        /// When true, updates use the application clock's delta instead of the scene root's clock.
        /// </summary>
        public bool EmitInRealTime { get; set; }

        public new int UpdateBucket
        {
            get => base.UpdateBucket;
            set => base.UpdateBucket = value;
        }

        public SceneParticleEmitter(ParticleEmitterDef def, IParticleEmitterTarget emitsTo)
        {
            // Only def is checked. emitsTo is handed to the emitter as given.
            if (def == null) throw new ArgumentNullException(nameof(def));
            _pe = new ParticleEmitter(def, emitsTo);
        }

        public void EmitOneShot(Time dt, bool useEmissionScale = true)
        {
            // The frame pushed here is what DataStack.Get<SceneNode>() returns inside the
            // emitter's updaters for this call.
            using var popper = DataStack.PushStackFrame<SceneNode>(Node);
            _pe.EmitOneShot(dt, useEmissionScale);
        }

        public void EmitOneShot(int count, Time dt, bool useEmissionScale = true)
        {
            using var popper = DataStack.PushStackFrame<SceneNode>(Node);
            _pe.EmitOneShot(count, dt, useEmissionScale);
        }

        protected override void Update(SceneRoot root)
        {
            using var popper = DataStack.PushStackFrame<SceneNode>(Node);
            // The chosen delta feeds the emitter's own timing, so emission follows whichever clock
            // EmitInRealTime selects.
            _pe.Update(EmitInRealTime ? App.Clock.DeltaTime : root.Clock.DeltaTime);
        }
    }
}
