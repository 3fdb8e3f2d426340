using Ixmeno.Collections;
using Ixmeno.Graphics;
using Ixmeno.Timing;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ixmeno.Particles
{
    /// <summary>
    /// Turns a per-second rate into whole particles per update, carrying the fractional remainder
    /// from one update to the next.
    /// </summary>
    public class ParticleEmitter
    {
        #region Public Classes

        /// <summary>
        /// Pushed onto the DataStack for the duration of each emission made by Update.
        /// </summary>
        public class EmissionRateInfo
        {
            /// <summary>
            /// The scaled rate used for that update.
            /// </summary>
            public float EmitPerSecond;
            /// <summary>
            /// The fractional particle left over after that update's whole particles were taken.
            /// </summary>
            public float PartialAccumulatedParticle;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// After any update that emits, this holds the leftover below 1. It is only reduced when at
        /// least one particle is emitted.
        /// </summary>
        private float _accumulatedParticles;

        /// <summary>
        /// Created once and reused. Its values are overwritten on each emitting update, so readers
        /// should not hold on to it past the emission.
        /// </summary>
        private ParticleEmitter.EmissionRateInfo _rateInfo;

        #endregion

        #region Public Emitter State Properties

        /// <summary>
        /// Gets the particle emitter definition being used for this emitter.
        /// </summary>
        public ParticleEmitterDef Def
        {
            get => (p_def);

            // MemberNotNull lets the constructor satisfy nullability by assigning through this
            // setter.
            [MemberNotNull(nameof(p_def))]
            set => p_def = (value ?? throw new ArgumentNullException(nameof(value)));
        }
        private ParticleEmitterDef p_def;

        /// <summary>
        /// Gets or sets the particle system that particles are being emitted to.
        /// </summary>
        /// <remarks>
        /// Particle systems cannot be changed mid-emit, and should only be changed before a value emission step.
        /// </remarks>
        public IParticleEmitterTarget? EmitsTo { get; set; }

        /// <summary>
        /// Gets or sets the particle emission scaling factor, essentially the amount by which particle emissions are scaled.
        /// These scalings can only increase or decrease the total rate of emission, and should normally range from (0.0, 1.0).
        /// </summary>
        public float EmissionScale { get; set; } = 1;

        #endregion

        #region Public Constructors

        public ParticleEmitter(ParticleEmitterDef def, IParticleEmitterTarget? emitsTo)
        {
            // Checked here so that the exception names def rather than the setter's value.
            if(def == null) { throw new ArgumentNullException(nameof(def)); }

            Def = def;
            EmitsTo = emitsTo;
        }

        #endregion

        #region Public Methods

        public void Update(Time dt)
        {
            // With no target, time is not accumulated either, so any time spent without a target
            // produces nothing later.
            if(EmitsTo == null) { return; }

            // Scale is applied once here. The emit call below passes false, so the scale is not
            // applied a second time.
            float emitRate = Def.EmitPerSecond * EmissionScale;

            // 2. Find how many particles where would be emitted in this time; process in whole numbers
            _accumulatedParticles += (float)dt * emitRate;
            // Truncates toward zero. At 30 per second and dt 0.05, the total reaches 1.5, one
            // particle is emitted and 0.5 carries over. The next update reaches 2.0 and emits 2. A
            // negative rate makes the total negative, which never emits.
            int totalNewParticles = (int)_accumulatedParticles;

            // 3. Split this into particle emissions for this frame
            if (totalNewParticles > 0)
            {
                // 3.1. Remove this count from consideration in the future
                _accumulatedParticles -= totalNewParticles;

                // 3.4. Push emit rate information onto the stack
                if (_rateInfo == null) { _rateInfo = new EmissionRateInfo(); }
                _rateInfo.EmitPerSecond = emitRate;
                // The frame is popped when stackData goes out of scope, right after the emission
                // below.
                _rateInfo.PartialAccumulatedParticle = _accumulatedParticles;
                using DataStack.StackFramePopper stackData = DataStack.PushStackFrame(_rateInfo);

                // 3.5. Emit these particles
                EmitOneShot(totalNewParticles, dt, false);
            }
        }

        public void EmitOneShot(Time dt, bool useEmissionScale = true)
        {
            if(EmitsTo == null) { throw new InvalidOperationException("No EmitsTo particle system set."); }

            // The count is drawn at random from Def.EmitPerOneShot using the target's per-thread
            // generator.
            int count = EmitsTo.GetCurrentThreadRand().Int32(Def.EmitPerOneShot);
            EmitOneShot(count, dt, useEmissionScale);
        }

        public void EmitOneShot(int count, Time dt, bool useEmissionScale = true)
        {
            if (EmitsTo == null) { throw new InvalidOperationException("No EmitsTo particle system set."); }

            if (useEmissionScale)
            {
                // Ceiling rounds any positive scaled count up to at least 1. A count of 3 at scale
                // 0.1 gives 0.3, which becomes 1. A scale of 0 gives 0.
                count = (int)Mathx.Ceiling(count * EmissionScale);
            }

            // Def supplies the initializers that run before and after the emission.
            EmitsTo.EmitOneShot(count, dt, Def.PreInitializers, Def.PostInitializers, false);
        }

        #endregion
    }
}
