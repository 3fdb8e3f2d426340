using Ixmeno.Pooling;
using Ixmeno.Timing;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Ixmeno.Particles
{
    /// <summary>
    /// Encapsulates a particle array of delta-times, or ticks of time, to update particles by.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Particle systems have to account for the fact that different particles may be updated by a different amount of time.
    /// This is primarily important for two cases:
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>If particle system time scaling is used, as is common when slow-motion effects are used within a game.</description>
    /// </item>
    /// <item>
    /// <description>New particles are spawned in the middle of a particle simulation update.</description>
    /// </item>
    /// </list>
    /// <para>
    /// As particle systems are typically simulated in an asynchronous job in Ixmeno Engine, some particles may be newly spawned in the middle
    /// of its work. For example, if one particle is emitted with 1/10th of the deltatime strength to a particle system, the newly spawned particle
    /// will expect all subsequent calculations to only have received 1/10th of a timestep.
    /// </para>
    /// <para>
    /// This can be resolved by giving each particle its own deltatime to simulate with, via <see cref="ParticleSystem.UpdateWithArrayInternal(ParticleCollection, ParticleDeltaTime)"/>.
    /// This struct encapsulates the array of deltatimes that need to be provided to such a routine, via <see cref="ParticleDeltaTime.this[int]"/>.
    /// Since this requires allocating one <see cref="float"/> per particle per update, a uniform method of updating the entire system without an array
    /// is provided with <see cref="ParticleSystem.UpdateWithUniformDT(ParticleCollection, Time)"/>.
    /// </para>
    /// <para>
    /// Calling this later method determines whether any particles were created during its simulation step, and, if so, updates <b>only the new particles</b>
    /// with the same delta time as the rest of the system. 
    /// </para>
    /// </remarks>
    public readonly struct ParticleDeltaTime : IDisposable
    {
        #region Public Fields

        /// <summary>
        /// Copies of this struct all point at the same array, so a write through one indexer shows
        /// through every copy.
        /// </summary>
        private readonly float[] _dtArray;
        /// <summary>
        /// The pooled array is released by Dispose. Nothing here should be read after that.
        /// </summary>
        private readonly TempArray<float> _tempArray;
        /// <summary>
        /// A factor of 0 maps every index to slot 0, giving one uniform dt. A factor of 1 gives one
        /// slot per particle. With count 1, this[57] reads _dtArray[0].
        /// </summary>
        private readonly int _indexFactor;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a particle's deltatime (dt) by its index.
        /// </summary>
        /// <param name="index">The zero-based index of the particle within its system.</param>
        /// <returns>The read/writeable deltatime for the specified particle.</returns>
        public ref float this[int index]
        {
            // Returns a ref, so callers can write a particle's dt in place.
            [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
            get { return ref _dtArray[index * _indexFactor]; }
        }

        /// <summary>
        /// Gets the uniform timestep to update by, assuming there were no additions to the particle system since the first
        /// time the simulation update step was performed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This <b>is not guaranteed to exist</b>. Situations where this <b>will not exist</b> includes:
        /// </para>
        /// <list type="bullet">
        /// <item>
        /// <description>New local emissions occur</description>
        /// </item>
        /// <item>
        /// <description>New target emissions occur from a previously simulated particle system</description>
        /// </item>
        /// </list>
        /// </remarks>
        public float? UniformDT
        {
            // The value is non-null exactly when the struct was built with a count of 0 or 1.
            [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
            get
            {
                // If no additional particles were created, just use the first
                if (_indexFactor == 0) { return (_dtArray[0]); }

                // With a per-particle array there is no single value to report.
                return (null);
            }
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructs a delta time structure with a single uniform time step.
        /// </summary>
        /// <param name="dt">The uniform delta time.</param>
        public ParticleDeltaTime(Time dt) : this(1)
        {
            // Chains through count 1 so that every index reads this one slot.
            _dtArray[0] = (float)dt;
        }

        /// <summary>
        /// Constructs a delta time structure with a specific count of individual time steps per-particle.
        /// </summary>
        /// <param name="count">The total number of particles to allocate deltatime for within the current simulation jobs.</param>
        public ParticleDeltaTime(int count)
        {
            // The array comes from a pool and must be returned through Dispose.
            _tempArray = TempArray<float>.AllocMin(count);
            _dtArray = _tempArray.Array;
            // A count of 0 or 1 is treated as uniform. Only larger counts give per-particle slots.
            _indexFactor = (count > 1 ? 1 : 0);
        }

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public void Dispose()
        {
            // Releases the pooled array. The struct still refers to it, so any copy must not be
            // used afterwards.
            _tempArray.Dispose();
        }

        #endregion

        #region Accessor Methods

        /// <summary>
        /// Gets a <see cref="Vector2"/> directly from the deltatime array -- useful for embedding a deltatime directly within
        /// a <see cref="Vector2"/> shared table componet (combining two components into a single <see cref="Vector2"/>).
        /// </summary>
        /// <param name="i">The particle index.</param>
        /// <returns>A reference to the vector, backed by the array.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public ref Vector2 GetVector2(int i)
        {
            // The returned vector overlays this[i] and the next float in the array. With a factor
            // of 1, GetVector2(4) covers slots 4 and 5, so the array must extend past index i.
            return ref Unsafe.As<float, Vector2>(ref this[i]);
        }

        /// <summary>
        /// Gets a <see cref="Vector3"/> directly from the deltatime array -- useful for embedding a deltatime directly within
        /// a <see cref="Vector3"/> shared table componet (combining two components into a single <see cref="Vector3"/>).
        /// </summary>
        /// <param name="i">The particle index.</param>
        /// <returns>A reference to the vector, backed by the array.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public ref Vector3 GetVector3(int i)
        {
            // Overlays this[i] and the next two floats. With a factor of 1, GetVector3(4) covers
            // slots 4 to 6.
            return ref Unsafe.As<float, Vector3>(ref this[i]);
        }

        /// <summary>
        /// Gets a <see cref="Vector4"/> directly from the deltatime array -- useful for embedding a deltatime directly within
        /// a <see cref="Vector4"/> shared table componet (combining two components into a single <see cref="Vector4"/>).
        /// </summary>
        /// <param name="i">The particle index.</param>
        /// <returns>A reference to the vector, backed by the array.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public ref Vector4 GetVector4(int i)
        {
            // Overlays this[i] and the next three floats. With a factor of 1, GetVector4(4) covers
            // slots 4 to 7.
            return ref Unsafe.As<float, Vector4>(ref this[i]);
        }

        #endregion
    }
}
