/*
 * Keeps event handlers per key in a dictionary that is created only when the first handler is
 * added, so an instance with no subscribers holds just a null reference. Add and Remove read the
 * current handler through Get, pass it and the new handler to a caller-supplied combine function,
 * and Store writes the result back or drops the key when the result is null. SparseEventKey takes
 * a distinct number from a shared counter, and equality and hashing compare only that number.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixmeno.Performance
{
    public struct SparseEventManager
    {
        Dictionary<SparseEventKey, Delegate>? _handlers;

        public THandler? Get<THandler>(SparseEventKey eventKey) where THandler : Delegate
        {
            if (_handlers is not null && _handlers.TryGetValue(eventKey, out var handler))
            {
                // The cast throws InvalidCastException if this key was last stored with a
                // different delegate type.
                return (THandler)handler;
            }
            // don't allocate
            return null;
        }

        /// <summary>
        /// Stores combine(current, handler), which callers pass as the delegate sum. The dictionary
        /// is created on the first add.
        /// </summary>
        public void Add<THandler>(SparseEventKey eventKey, THandler handler, Func<THandler?, THandler, THandler?> combine) where THandler : Delegate
        {
            _handlers ??= new Dictionary<SparseEventKey, Delegate>();
            Store(eventKey, combine(Get<THandler>(eventKey), handler));
        }

        /// <summary>
        /// Stores combine(current, handler), which callers pass as the delegate difference. A null
        /// result removes the key.
        /// </summary>
        public void Remove<THandler>(SparseEventKey eventKey, THandler handler, Func<THandler?, THandler, THandler?> combine) where THandler : Delegate
        {
            if (_handlers is null)
            {
                return;
            }
            Store(eventKey, combine(Get<THandler>(eventKey), handler));
        }

        void Store(SparseEventKey eventKey, Delegate? handler)
        {
            // Store is only reached with a non-null dictionary, because Add creates it first and
            // Remove returns early without it.
            if (handler is null)
            {
                // Removing a key that isn't present does nothing.
                _handlers!.Remove(eventKey);
            }
            else
            {
                _handlers![eventKey] = handler;
            }
        }
    }

    public readonly struct SparseEventKey : IEquatable<SparseEventKey>
    {
        // Start with 1 in case default(SparseEventKey) (key == 0) gets used by accident
        static uint s_lastKey = 0;
        readonly uint _key;

        public SparseEventKey()
        {
            // Interlocked keeps keys distinct when they are created on several threads at once,
            // and the first key made is 1.
            _key = Interlocked.Increment(ref s_lastKey);
        }

        public bool Equals(SparseEventKey other)
        {
            return _key == other._key;
        }

        public override bool Equals(object? obj)
        {
            if (obj is SparseEventKey other)
            {
                return Equals(other);
            }
            return false;
        }

        /// <summary>
        /// The key's bits are reused as the hash, so key 5 hashes to 5.
        /// </summary>
        public override int GetHashCode() => unchecked((int)_key);

        public static bool operator ==(SparseEventKey left, SparseEventKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SparseEventKey left, SparseEventKey right)
        {
            return !left.Equals(right);
        }
    }
}
