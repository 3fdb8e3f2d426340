/*
 * Serializes every state access and every draw from one FastRand instance through a spin lock, so
 * the instance can be shared across threads. Only GetState, SetState, Reseed and UInt64 take the
 * lock here, and each call locks on its own, so a method that draws several times may interleave
 * with other threads between draws.
 */
using System.Runtime.CompilerServices;
using System.Threading;

namespace Ixmeno.Random
{
    /// <summary>
    /// Thread-safe variant of <see cref="FastRand"/>.
    /// </summary>
    public class ThreadSafeFastRand : FastRand
    {
        /// <inheritdoc cref="FastRand()" />
        public ThreadSafeFastRand() { }

        /// <inheritdoc cref="FastRand(ulong)" />
        public ThreadSafeFastRand(ulong seed) : base(seed) { }

        /// <inheritdoc cref="FastRand(ulong, ulong)" />
        public ThreadSafeFastRand(ulong a, ulong b) : base(a, b) { }

        /// <inheritdoc />
        public override void GetState(out ulong a, out ulong b)
        {
            EnterMutex();
            base.GetState(out a, out b);
            ExitMutex();
        }

        /// <inheritdoc />
        public override void SetState(ulong a, ulong b)
        {
            EnterMutex();
            base.SetState(a, b);
            ExitMutex();
        }

        /// <inheritdoc />
        public override void Reseed(ulong seed)
        {
            EnterMutex();
            base.Reseed(seed);
            ExitMutex();
        }

        /// <inheritdoc />
        public override ulong UInt64()
        {
            EnterMutex();
            var u = base.UInt64();
            ExitMutex();
            // The value is read into a local under the lock and returned after release.
            return u;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void EnterMutex()
        {
            // Busy-waits until the flag is swapped from 0 to 1. The lock is not reentrant, so
            // entering twice on one thread spins forever.
            while (Interlocked.CompareExchange(ref _mutex, 1, 0) != 0) { }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void ExitMutex()
        {
            // The interlocked write releases the lock with a full fence, so state written under it
            // is visible to the next holder.
            Interlocked.Exchange(ref _mutex, 0);
        }

        /// <summary>
        /// Lock flag: 0 when free, 1 when held.
        /// </summary>
        int _mutex;
    }
}
