/*
 * Hands out small numeric IDs for shader constants, numbered separately for each
 * ShaderConstantType, and keeps process-wide maps between (name, type) and (number, type).
 * Allocate assigns or returns IDs under a lock. Lookup and TryLookup resolve names, and
 * GetConstantName resolves numbers back to names. Equality, hashing and ordering use only the
 * number.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixmeno.Performance;

namespace Ixmeno.Graphics
{
    public readonly struct ShaderConstantID : IEquatable<ShaderConstantID>, IComparable<ShaderConstantID>
    {
        #region Instance
        /// <summary>
        /// The number alone. The type is not stored, so callers must keep it alongside the ID.
        /// </summary>
        private readonly uint _id;
        #endregion Instance

        #region Static
        /// <summary>
        /// Serialises Allocate so the check, counter bump and two inserts happen as one step.
        /// Lookups read the concurrent maps without it.
        /// </summary>
        private static readonly LockObject s_lockObj = new();
        private static readonly ConcurrentDictionary<(string, ShaderConstantType), uint> s_idsByName = new();
        private static readonly ConcurrentDictionary<(uint, ShaderConstantType), string> s_namesByID = new();
        /// <summary>
        /// Next number for each type. It is a plain Dictionary, so it is touched only under the
        /// lock.
        /// </summary>
        private static readonly Dictionary<ShaderConstantType, uint> s_nextIDs = new();
        #endregion Static

        public static IEqualityComparer<ShaderConstantID> EqualityComparer => ShaderConstantIDComparer.Instance;

        public static IComparer<ShaderConstantID> Comparer => ShaderConstantIDComparer.Instance;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ShaderConstantID(uint id)
        {
            this._id = id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetConstantName(ShaderConstantType constantType)
        {
            // Throws KeyNotFoundException if this number was never allocated for the given type.
            return s_namesByID[(this._id, constantType)];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ShaderConstantID other)
        {
            // Compares numbers only. A Float ID and an Int ID that share a number are equal.
            return this._id == other._id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object? obj)
        {
            if (obj is ShaderConstantID scid)
            {
                return this.Equals(scid);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            return (int)this._id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(ShaderConstantID other)
        {
            return (int)(this._id - other._id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            return this._id.ToString();
        }

        /// <summary>
        /// Finds an already allocated ID. It never allocates one, so an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public static ShaderConstantID Lookup(string constantName, ShaderConstantType constantType)
        {
            if (constantName is null)
            {
                throw new ArgumentNullException(nameof(constantName));
            }

            if (s_idsByName.TryGetValue((constantName, constantType), out var id))
            {
                return new ShaderConstantID(id);
            }
            else
            {
                throw new KeyNotFoundException($"No loaded shader has a constant named '{constantName}' of type '{constantType}'.");
            }
        }

        public static bool TryLookup(string constantName, ShaderConstantType constantType, out ShaderConstantID constantID)
        {
            if (constantName is null)
            {
                throw new ArgumentNullException(nameof(constantName));
            }

            if (s_idsByName.TryGetValue((constantName, constantType), out var id))
            {
                constantID = new(id);
                return true;
            }
            else
            {
                // The default ID has number 0, which is also the first number given out for each
                // type. Only the return value tells a miss apart.
                constantID = default;
                return false;
            }
        }

        /// <summary>
        /// Returns the existing ID when the (name, type) pair is known. Otherwise it takes the
        /// type's next number, starting at 0. Example: Float "a" gets 0, Float "b" gets 1, and then
        /// Int "c" gets 0.
        /// </summary>
        public static ShaderConstantID Allocate(string constantName, ShaderConstantType constantType)
        {
            lock (s_lockObj)
            {
                if (!s_idsByName.TryGetValue((constantName, constantType), out var newID))
                {
                    if (!s_nextIDs.TryGetValue(constantType, out newID))
                    {
                        newID = 0;
                    }

                    // The counter is bumped before the inserts, so a number is never reused within
                    // a type.
                    s_nextIDs[constantType] = newID + 1;

                    if (!s_idsByName.TryAdd((constantName, constantType), newID))
                    {
                        throw new Exception("Internal error.");
                    }

                    if (!s_namesByID.TryAdd((newID, constantType), constantName))
                    {
                        throw new Exception("Internal error.");
                    }
                }

                return new ShaderConstantID(newID);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(ShaderConstantID scid1, ShaderConstantID scid2)
        {
            return scid1._id == scid2._id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(ShaderConstantID scid1, ShaderConstantID scid2)
        {
            return scid1._id != scid2._id;
        }

        /// <summary>
        /// Exposes the raw number, for example for indexing per-type arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator uint(ShaderConstantID scid)
        {
            return scid._id;
        }

        /// <summary>
        /// A single shared instance used as both equality comparer and sorting comparer, keyed on
        /// the raw number like the struct's own members.
        /// </summary>
        private class ShaderConstantIDComparer : IEqualityComparer<ShaderConstantID>, IComparer<ShaderConstantID>
        {
            public static readonly ShaderConstantIDComparer Instance = new();

            public bool Equals(ShaderConstantID x, ShaderConstantID y)
            {
                return x._id == y._id;
            }

            public int GetHashCode(ShaderConstantID obj)
            {
                return (int)obj._id;
            }

            public int Compare(ShaderConstantID x, ShaderConstantID y)
            {
                return (int)(x._id - y._id);
            }
        }
    }
}
