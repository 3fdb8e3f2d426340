/*
 * Runs one particle system: it owns a ParticleSystemState, emits new particles, advances existing
 * ones and turns them into renderer geometry and a bounding rect on demand. An emission runs the
 * caller's pre-initializers, then the def's Initializers, then the caller's post-initializers, and
 * finally an FPS-compensation update over the new index range only. Update advances all particles
 * and then emits from a running fractional total. Geometry and the bounding rect are cached and
 * marked stale by InvalidateCachedState, which emission, updates, allocation and deletion call.
 * When the def enables multithreading, updaters and the renderer are split into index chunks with
 * FastParallel.For, and each thread uses its own random generator.
 */
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Performance;
using Ixmeno.Pooling;
using Ixmeno.Random;
using Ixmeno.Timing;

namespace Ixmeno.Particles
{
    public class ParticleSystem : IDisposable, IParticleEmitterTarget
    {
        /// <summary>
        /// Each thread gets its own generator, created lazily by GetRand, so chunks running on
        /// different threads do not share one.
        /// </summary>
        [ThreadStatic] private static FastRand s_threadRand;

        #region Fields
        private readonly GraphicsManager _gfx;
        private readonly ParticleSystemState _state;

        /// <summary>
        /// Renderer-specific geometry created by _renderer. It is disposed when the renderer
        /// changes and when this system is disposed, if it implements IDisposable.
        /// </summary>
        private object _geometry;
        /// <summary>
        /// The renderer that the current _geometry was built for. RefreshGeometry compares it with
        /// Def.Renderer to detect a swap.
        /// </summary>
        private IParticleRenderer _renderer;
        private bool _needUpdateGeometry;

        /// <summary>
        /// Result of the last GetBoundingRect computation, set to null when there were no
        /// particles. It is only returned while _needUpdateBoundingRect is false.
        /// </summary>
        private Rect? _cachedBoundingRect;
        private bool _needUpdateBoundingRect;
        /// <summary>
        /// Created on the first multithreaded GetBoundingRect call and used to serialise the
        /// merging of chunk rects.
        /// </summary>
        private LockObject _boundingRectLock; // need to make sure only allocate if needed

        /// <summary>
        /// Update sets this while it emits, so the nested emission, allocation and updater calls do
        /// not each invalidate. Update then invalidates once afterwards.
        /// </summary>
        private bool _suppressCachedStateInvalidation;

        /// <summary>
        /// Fractional particles owed by Update. It can go negative because the emitted count is
        /// rounded up: 0.96 owed emits 1 and leaves -0.04.
        /// </summary>
        private float _accumulatedParticles;
        #endregion

        #region Properties
        /// <summary>
        /// The setter throws on null; AllowNull only relaxes the declared input type for callers.
        /// </summary>
        [AllowNull]
        public ParticleSystemDef Def
        {
            get => _def;
            [MemberNotNull(nameof(_def))] set =>
                _def = value ?? throw new ArgumentNullException(nameof(value));
        }
        private ParticleSystemDef _def = null!;

        public int ParticleCount => _state.ParticleCount;
        public bool EnableEmission { get; set; } = true;
        public float EmissionScale { get; set; } = 1;
        #endregion

        #region Constructors
        /// <summary>
        /// The constructor subscribes to the state's allocation and deletion events, so geometry is
        /// resized and caches are invalidated whenever particles are added or removed.
        /// def.InitCapacity must be above zero or the state throws.
        /// </summary>
        public ParticleSystem(GraphicsManager gfx, ParticleSystemDef def)
        {
            if (gfx == null) throw new ArgumentNullException("gfx");
            if (def == null) throw new ArgumentNullException("def");
            _gfx = gfx;
            Def = def;
            _state = new ParticleSystemState(def.InitCapacity);
            _state.ParticlesAllocated += OnParticlesAllocated;
            _state.ParticlesDeleted += OnParticlesDeleted;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Frees the native particle buffers held by the state, and the geometry if it is
        /// disposable.
        /// </summary>
        public void Dispose()
        {
            _state.Dispose();
            (_geometry as IDisposable)?.Dispose();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Emits Def.EmitPerOneShot particles, scaled by EmissionScale unless useEmissionScale is
        /// false.
        /// </summary>
        public void EmitOneShot(Time dt, List<IParticleDataUpdater>? preInitializers = null,
            List<IParticleDataUpdater>? postInitializers = null, bool useEmissionScale = true)
        {
            EmitOneShot(Def.EmitPerOneShot, dt, preInitializers, postInitializers, useEmissionScale);
        }

        public void EmitOneShot(int count, Time dt, List<IParticleDataUpdater>? preInitializers = null,
            List<IParticleDataUpdater>? postInitializers = null, bool useEmissionScale = true)
        {
            // Scaling truncates toward zero. 5 particles at EmissionScale 0.5 give 2, and 1 at 0.9
            // gives 0, which returns without emitting. The new particles occupy [start, start +
            // count), and every stage below touches only that range.
            if (useEmissionScale) count = (int)(count * this.EmissionScale);
            if (count < 0) throw new ArgumentOutOfRangeException("count");
            if (count == 0) return;
            var start = _state.ParticleCount;
            _state.AllocParticles(count);
            // The def's delete mode is copied onto the state before any updater runs, because
            // updaters may delete particles and the state reads DeleteMode at the moment of
            // deletion.
            _state.DeleteMode = Def.DeleteMode;
            using (var dts = new ParticleDeltaTime(dt))
            {
                // pre-init
                if (preInitializers != null)
                {
                    for (var i = 0; i < preInitializers.Count; ++i)
                    {
                        var updater = preInitializers[i];
                        if (Def.EnableMultithreading && updater.AllowMultithreading)
                        {
                            // The tuple is wrapped so the static lambda can reach this system, the
                            // updater and dts without capturing locals. The using releases the
                            // wrapper once the parallel loop has finished.
                            using var tdata = TempWrapper<(ParticleSystem, IParticleDataUpdater, ParticleDeltaTime)>.Alloc((this, updater, dts));
                            FastParallel.For(
                                start,
                                start + count,
                                static (j, k, data) =>
                                {
                                    var (system, updater, dts) = ((TempWrapper<(ParticleSystem, IParticleDataUpdater, ParticleDeltaTime)>)data).Value;
                                    // Each chunk covers [j, k) and passes k - j as its count,
                                    // using the generator of whichever thread runs it.
                                    updater.UpdateParticles(system._state, in dts, j, k - j, GetRand());
                                },
                                data: tdata
                            );
                        }
                        else
                        {
                            updater.UpdateParticles(_state, in dts, start, count, GetRand());
                        }
                    }
                }

                // init values
                for (var i = 0; i < Def.Initializers.Count; ++i)
                {
                    // Def.Initializers run between the caller's pre and post lists, so
                    // post-initializers see and may overwrite the values they set.
                    var init = Def.Initializers[i];
                    if (Def.EnableMultithreading && init.AllowMultithreading)
                    {
                        using var tdata = TempWrapper<(ParticleSystem, IParticleDataUpdater, ParticleDeltaTime)>.Alloc((this, init, dts));
                        FastParallel.For(
                            start,
                            start + count,
                            static (j, k, data) =>
                            {
                                var (system, init, dts) = ((TempWrapper<(ParticleSystem, IParticleDataUpdater, ParticleDeltaTime)>)data).Value;
                                init.UpdateParticles(system._state, in dts, j, k - j, GetRand());
                            },
                            data: tdata
                        );
                    }
                    else
                    {
                        init.UpdateParticles(_state, in dts, start, count, GetRand());
                    }
                }

                // post-init
                if (postInitializers != null)
                {
                    for (var i = 0; i < postInitializers.Count; ++i)
                    {
                        var updater = postInitializers[i];
                        if (Def.EnableMultithreading && updater.AllowMultithreading)
                        {
                            using var tdata = TempWrapper<(ParticleSystem, IParticleDataUpdater, ParticleDeltaTime)>.Alloc((this, updater, dts));
                            FastParallel.For(
                                start,
                                start + count,
                                static (j, k, data) =>
                                {
                                    var (system, updater, dts) = ((TempWrapper<(ParticleSystem, IParticleDataUpdater, ParticleDeltaTime)>)data!).Value;
                                    updater.UpdateParticles(system._state, in dts, j, k - j, GetRand());
                                },
                                data: tdata
                            );
                        }
                        else
                        {
                            updater.UpdateParticles(_state, in dts, start, count, GetRand());
                        }
                    }
                }

                // FPS Compensation
                switch (Def.FpsCompensation)
                {
                    // The new particles get one update pass, and the mode decides what delta time
                    // they see. With no compensation every particle gets the full dt, and
                    // initializing: true limits the pass to updaters with UpdateAfterInit set.
                    case FpsCompensationMode.None:
                        UpdateRange(start, count, in dts, initializing: true);
                        break;

                    // Each new particle gets its own delta time, derived from its index in the
                    // batch and the partial particle carried by an EmissionRateInfo on DataStack
                    // (0 when none), times FpsCompensationStrength. Every updater then runs on
                    // them.
                    case FpsCompensationMode.Uniform:
                    {
                        ParticleEmitter.EmissionRateInfo? info;
                        DataStack.TryGetValue<ParticleEmitter.EmissionRateInfo>(out info);
                        var pap = info != null ? info.PartialAccumulatedParticle : 0;

                        using var dts2 = new ParticleDeltaTime(count);
                        for (var i = 0; i < count; ++i)
                        {
                            var val = ((i + pap) / count) * Def.FpsCompensationStrength;
                            dts2[i] = (float)dt * val;
                        }
                        UpdateRange(start, count, in dts2, initializing: false);
                    } break;

                    // Each new particle gets dt times a random Single from this thread's generator
                    // times FpsCompensationStrength, and every updater runs on them.
                    case FpsCompensationMode.Random:
                    {
                        var rand = GetRand();
                        using var dts2 = new ParticleDeltaTime(count);
                        for (var i = 0; i < count; ++i)
                        {
                            var val = rand.Single() * Def.FpsCompensationStrength;
                            dts2[i] = (float)dt * val;
                        }
                        UpdateRange(start, count, in dts2, initializing: false);
                    } break;

                    default: throw new ArgumentOutOfRangeException();
                }

                // When Update has suppressed invalidation this returns at once, and Update
                // invalidates after the emission instead.
                InvalidateCachedState();
            }
        }

        /// <summary>
        /// Existing particles are advanced first, so particles emitted this frame get only their
        /// emission-time update and not a second full step.
        /// </summary>
        public void Update(Time dt, bool deallocUnusedData = false)
        {
            using (var dts = new ParticleDeltaTime(dt))
            {
                UpdateRange(0, _state.ParticleCount, in dts, initializing: false);
                if (EnableEmission)
                {
                    // Example: dt 0.016, EmitPerSecond 60 and EmissionScale 1 add 0.96, which
                    // rounds up to 1 emitted particle and leaves -0.04 owed for the next frame.
                    _accumulatedParticles += (float)dt * Def.EmitPerSecond * EmissionScale;
                    var numPartEmit = (int)Mathx.Ceiling(_accumulatedParticles);
                    if (numPartEmit > 0)
                    {
                        _accumulatedParticles -= numPartEmit;
                        _suppressCachedStateInvalidation = true;
                        // EmissionScale is already part of the accumulated total, so it is not
                        // applied again.
                        this.EmitOneShot(numPartEmit, dt, useEmissionScale: false);
                        _suppressCachedStateInvalidation = false;
                        InvalidateCachedState();
                    }
                }

                if (deallocUnusedData)
                {
                    // Frees per-type buffers that were not requested since the previous
                    // DeallocUnused call.
                    _state.DeallocUnused();
                }
            }
        }

        /// <summary>
        /// When the def's renderer has changed, the old geometry is replaced with new geometry
        /// sized for the current particle count. Otherwise geometry is rebuilt only when it has
        /// been marked stale.
        /// </summary>
        public void RefreshGeometry()
        {
            if (Def.Renderer != _renderer)
            {
                _renderer = Def.Renderer;
                (_geometry as IDisposable)?.Dispose();
                _geometry = (_renderer != null) ? _renderer.CreateGeometry(_gfx, _state.ParticleCount) : null;
                _needUpdateGeometry = true;
            }
            if (_needUpdateGeometry)
            {
                if (_renderer != null)
                {
                    // PreUpdateGeometry runs once on the calling thread, before the UpdateGeometry
                    // calls that may be chunked.
                    _renderer.PreUpdateGeometry(_gfx, _state, _geometry);
                    if (Def.EnableMultithreading && _renderer.AllowMultithreading)
                    {
                        FastParallel.For(
                            0,
                            _state.ParticleCount,
                            static (i, j, data) => { var s = (ParticleSystem)data; s._renderer.UpdateGeometry(s._gfx, s._state, s._geometry, i, j - i); },
                            data: this
                        );
                    }
                    else
                    {
                        _renderer.UpdateGeometry(_gfx, _state, _geometry, 0, _state.ParticleCount);
                    }
                }
                _needUpdateGeometry = false;
            }
        }

        /// <summary>
        /// Rebuilds stale geometry, then draws with the def's material. Nothing is drawn when there
        /// is no renderer.
        /// </summary>
        public void Draw()
        {
            RefreshGeometry();
            if (_renderer != null)
            {
                _gfx.SetToMaterial(Def.Material);
                _renderer.DrawGeometry(_gfx, _state, _geometry, _state.ParticleCount);
            }
        }

        /// <summary>
        /// Returns the cache until it is invalidated. When there are particles but no renderer, the
        /// previous cached value is kept and the flag is cleared.
        /// </summary>
        public Rect? GetBoundingRect()
        {
            if (!_needUpdateBoundingRect) return _cachedBoundingRect;
            if (_state.ParticleCount == 0) _cachedBoundingRect = null;
            else if (Def.Renderer != null)
            {
                if (Def.EnableMultithreading && Def.Renderer.AllowMultithreading)
                {
                    if (_boundingRectLock == null) _boundingRectLock = new LockObject();
                    // Each chunk merges its rect into the cache under the lock, so the stale rect
                    // is dropped first.
                    _cachedBoundingRect = null;
                    FastParallel.For(
                        0,
                        _state.ParticleCount,
                        static (i, j, data) =>
                        {
                            var @this = (ParticleSystem)data;
                            var rect = @this.Def.Renderer!.CalculateBoundingRect(@this._state, i, j - i);
                            lock (@this._boundingRectLock!)
                            {
                                // The first chunk to finish seeds the cache, and later chunks are
                                // merged into it with Rect.BoundRects in whatever order they
                                // complete.
                                if (!@this._cachedBoundingRect.HasValue) @this._cachedBoundingRect = rect;
                                else @this._cachedBoundingRect = Rect.BoundRects(@this._cachedBoundingRect.Value, rect);
                            }
                        },
                        data: this
                    );
                }
                else
                {
                    _cachedBoundingRect = Def.Renderer.CalculateBoundingRect(_state, 0, _state.ParticleCount);
                }
            }
            _needUpdateBoundingRect = false;
            return _cachedBoundingRect;
        }

        /// <summary>
        /// Invalidates only when something was deleted. Deletion follows the state's current
        /// DeleteMode.
        /// </summary>
        public void Clear()
        {
            if (_state.ParticleCount > 0)
            {
                _state.DeleteParticles(0, _state.ParticleCount);
                InvalidateCachedState();
            }
        }
        #endregion

        #region IParticleEmitterTarget Interface
        /// <summary>
        /// Lets emitter defs draw random counts from this system's per-thread generator.
        /// </summary>
        Rand IParticleEmitterTarget.GetCurrentThreadRand() => GetRand();
        #endregion

        #region Private Helpers
        /// <summary>
        /// Raised only when the bounding rect goes from computed to stale, so listeners hear once
        /// per change until GetBoundingRect runs again.
        /// </summary>
        public event EventHandler<EventArgs>? BoundingRectInvalidated;

        /// <summary>
        /// Runs Def.Updaters in order over [startIndex, startIndex + count). dt holds either one
        /// uniform value or one value per particle in the range, indexed from startIndex.
        /// </summary>
        private void UpdateRange(int startIndex, int count,
            in ParticleDeltaTime dt, bool initializing)
        {
            if (startIndex < 0) throw new ArgumentOutOfRangeException("startIndex");
            if (count < 0 || startIndex + count > _state.ParticleCount) throw new ArgumentOutOfRangeException("count");
            if (count == 0) return;
            _state.DeleteMode = Def.DeleteMode;
            for (var i = 0; i < Def.Updaters.Count; ++i)
            {
                var updater = Def.Updaters[i];
                // In the emission pass with no FPS compensation, only updaters flagged
                // UpdateAfterInit run.
                if (initializing && !updater.UpdateAfterInit) continue;
                // The count is recorded before each updater so the range can shrink by however
                // many particles that updater deleted: 100 in range with 5 deleted leaves 95 for
                // the next updater.
                var origCount = _state.ParticleCount;
                // Ranges of 32 particles or fewer stay on the calling thread.
                if (count > 32 && Def.EnableMultithreading && Def.Updaters[i].AllowMultithreading)
                {
                    using var tdata = TempWrapper<(ParticleSystem, IParticleDataUpdater, ParticleDeltaTime, int)>.Alloc((this, updater, dt, startIndex));
                    FastParallel.For(
                        startIndex,
                        startIndex + count,
                        static (j, k, data) =>
                        {
                            var (system, updater, dt, start) = ((TempWrapper<(ParticleSystem, IParticleDataUpdater, ParticleDeltaTime, int)>)data).Value;
                            // A uniform dt applies to any chunk unchanged.
                            if (dt.UniformDT.HasValue)
                            {
                                updater.UpdateParticles(system._state, in dt, j, k - j, GetRand());
                                return;
                            }
                            // Updaters index dt from their own start, so the chunk gets the part
                            // of dt that begins at particle j.
                            using var chunkDt = new ParticleDeltaTime(k - j);
                            // For example, with startIndex 10, the chunk starting at j = 42 copies
                            // from dt[32] onward.
                            for (var n = 0; n < k - j; ++n) chunkDt[n] = dt[j - start + n];
                            updater.UpdateParticles(system._state, in chunkDt, j, k - j, GetRand());
                        },
                        data: tdata
                    );
                }
                else
                {
                    updater.UpdateParticles(_state, in dt, startIndex, count, GetRand());
                }
                // hack to support updaters deleting particles
                count -= origCount - _state.ParticleCount;
            }
            InvalidateCachedState();
        }

        /// <summary>
        /// Does nothing while Update is emitting. Otherwise it marks the geometry stale and raises
        /// BoundingRectInvalidated only on the first invalidation since the rect was last computed.
        /// </summary>
        private void InvalidateCachedState()
        {
            if (_suppressCachedStateInvalidation) return;

            _needUpdateGeometry = true;

            if (!_needUpdateBoundingRect)
            {
                _needUpdateBoundingRect = true;
                BoundingRectInvalidated?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnParticlesAllocated(ParticleSystemState state, int count)
        {
            // Resizes only geometry that belongs to the def's current renderer; after a swap,
            // RefreshGeometry builds new geometry anyway.
            if (_renderer == Def.Renderer) _renderer?.AllocateGeometry(_geometry, count);
            InvalidateCachedState();
        }

        private void OnParticlesDeleted(ParticleSystemState state, int startIndex, int count)
        {
            // Passes the state's delete mode so the geometry removes the range the same way the
            // particle data did.
            if (_renderer == Def.Renderer) _renderer?.DeleteGeometry(_geometry, startIndex, count, state.DeleteMode);
            InvalidateCachedState();
        }

        private static Rand GetRand() => s_threadRand ?? (s_threadRand = new FastRand());
        #endregion
    }
}
