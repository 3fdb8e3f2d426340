using Ixmeno.Developer.Editing;
using Ixmeno.Gui;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Performance;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Generic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ixmeno.Particles
{
    /// <summary>
    /// A statically unique identifier for a particle data property, which is used as a key into <see cref="ParticleData"/> /
    /// <see cref="ParticleDataF"/> dictionaries.
    /// </summary>
    /// <remarks>
    /// The number of particle data properties is only capped by available memory. Well-behaved particle simulations typically
    /// have <see cref="ParticleData"/> structures that are no larger than 256 bytes per particle, as the more data a simulation
    /// has per-particle, the more memory is needed by the simulator and the more memory needs to be copied to/from the particle
    /// system during simulation-update jobs.
    /// </remarks>
    public readonly struct ParticleDataID : IEquatable<ParticleDataID>, IComparable<ParticleDataID>, IEditable, IGenericSerializable
    {
        #region Public Static Properties

        /// <summary>
        /// An equality comparer for particle data IDs.
        /// </summary>
        public static IEqualityComparer<ParticleDataID> EqualityComparer => ParticleDataIDComparer.Instance;

        /// <summary>
        /// A comparer for particle data IDs.
        /// </summary>
        public static IComparer<ParticleDataID> Comparer => ParticleDataIDComparer.Instance;

        #endregion

        #region Public Static Fields

        /// <summary>
        /// IDs are handed out sequentially from 0, so numbers depend on the order names are
        /// allocated within a process.
        /// </summary>
        private static uint s_nextID;
        /// <summary>
        /// The lock makes the look-up-then-add in Allocate atomic across both dictionaries. Readers
        /// go lock-free through the concurrent dictionaries.
        /// </summary>
        private static readonly LockObject s_lockObj = new LockObject();
        /// <summary>
        /// Two-way maps between name and number. Entries are never removed here, so an allocated ID
        /// stays valid for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, uint> s_idsByName = new ConcurrentDictionary<string, uint>();
        private static readonly ConcurrentDictionary<uint, string> s_namesByID = new ConcurrentDictionary<uint, string>();

        #endregion

        #region Private Fields

        /// <summary>
        /// This number is the only instance state. Equality, hashing and ordering all use it.
        /// </summary>
        private readonly uint _id;

        #endregion

        #region Public Properties

        /// <summary>
        /// The name of this particle data identifier.
        /// </summary>
        public string Name => s_namesByID[_id];

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructs a new <see cref="ParticleDataID"/>.
        /// </summary>
        /// <param name="id">The unique, numeric ID.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ParticleDataID(uint id)
        {
            // The number is not checked against the registry, so Name and ToString throw
            // KeyNotFoundException for a number that was never allocated.
            _id = id;
        }

        #endregion

        #region Public Methods

        #region IEquatable / Comparing

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ParticleDataID other)
        {
            return _id == other._id;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object? obj)
        {
            if (obj is ParticleDataID id) { return Equals(id); }
            return false;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            // The hash is the ID itself, which stays distinct while IDs are below 2^31.
            return (int)_id;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(ParticleDataID other)
        {
            // The unsigned difference is reinterpreted as signed. For IDs 1 and 2, 1 - 2 wraps to
            // 0xFFFFFFFF and becomes -1. The sign is correct while the two IDs differ by less than
            // 2^31.
            return (int)(_id - other._id);
        }

        #endregion

        #region ToString

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            // Goes through Name, so it throws for an unallocated number.
            return ($"{Name} ({_id})");
        }

        #endregion

        #region IO Methods

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // The name is written instead of the number, because the number depends on allocation
            // order and may differ when read back.
            writer.Write(Name, WriteFlags.None, progressTracker, member);
        }

        #endregion

        #region IEditable

        /// <inheritdoc/>
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
        {
            // The ID is edited as a single inline text field.
            return (EditorFormFactor.Inline);
        }

        /// <inheritdoc/>
        object? IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
        {
            string name = Name;

            // Read-only editor flags make the field non-editable.
            string name2 = gui.TextEditField(TextEditField.Style.SingleLine, name, flags.ReadOnly());
            // A changed name allocates or reuses the ID for that name. The struct is readonly, so
            // the caller receives the new value.
            if (name2 != name) { return (Allocate(name2)); }

            // With no change, the same ID is returned.
            return (this);
        }

        #endregion

        #endregion

        #region Allocation

        /// <summary>
        /// Looks-up an existing particle data ID by name, if it currently exists. Otherwise, throws an exception.
        /// </summary>
        /// <param name="name">The name of the particle data identifier field.</param>
        /// <returns>The resultant particle data identifier, if <paramref name="name"/> already exists.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> was null.</exception>
        /// <exception cref="KeyNotFoundException"><paramref name="name"/> was not found.</exception>
        public static ParticleDataID Lookup(string name)
        {
            // Null is rejected here because a concurrent dictionary would throw on a null key
            // anyway.
            if (name == null) { throw new ArgumentNullException(nameof(name)); }

            // Looks up without taking the lock, because the concurrent dictionary allows reads
            // during an Allocate.
            if(!s_idsByName.TryGetValue(name, out uint id))
            {
                // Lookup never allocates; use Allocate to create a name.
                throw new KeyNotFoundException($"No loaded particle data ID named '{name}'.");
            }

            return new ParticleDataID(id);
        }

        /// <summary>
        /// Looks-up an existing particle data ID by name, if it currently exists.
        /// </summary>
        /// <param name="name">The name of the particle data identifier field.</param>
        /// <param name="id">The resultant particle data identifier, if <paramref name="name"/> already exists.</param>
        /// <returns>True if the particle data ID was found and <paramref name="id"/> was written with it, or false
        /// if no such particle data ID currently exists.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> was null.</exception>
        public static bool TryLookup(string name, out ParticleDataID id)
        {
            // Null is rejected here rather than left to the dictionary.
            if (name == null) { throw new ArgumentNullException(nameof(name)); }

            // Reads without the lock, the same way as Lookup.
            if(s_idsByName.TryGetValue(name, out uint id_))
            {
                id = new ParticleDataID(id_);
                return (true);
            }

            // On failure, id holds the default value, which carries number 0.
            id = default;
            return (false);
        }

        /// <summary>
        /// Allocates a new, unique named particle data identifier.
        /// </summary>
        /// <param name="name">The name of the particle data identifier.</param>
        /// <returns>The resultant particle data identifier.</returns>
        public static ParticleDataID Allocate(string name)
        {
            // Allocating a name that already exists returns its existing ID, so repeated calls
            // with one name always yield one ID. A null name throws from the dictionary.
            lock (s_lockObj)
            {
                // First, look up existing name
                if (!s_idsByName.TryGetValue(name, out uint id))
                {
                    // Acquire the next ID
                    id = s_nextID++;

                    // Add to both dictionaries, with a check just to be safe
                    if (!s_idsByName.TryAdd(name, id)) { throw new Exception("Internal error."); }
                    // Both adds happen under the lock with a fresh number, so a failure means the
                    // two maps no longer match.
                    if (!s_namesByID.TryAdd(id, name)) { throw new Exception("Internal error."); }
                }

                // Write result
                return (new ParticleDataID(id));
            }
        }

        #endregion

        #region IO Methods

        /// <summary>
        /// Reading goes through Allocate, so a name not yet seen in this process gets the next free
        /// number.
        /// </summary>
        [GenericConstructor]
        private static ParticleDataID ReadFrom(GenericSerialReader reader, MemberInfo? member)
        {
            string name = reader.Read<string>(ReadFlags.None, null, member);
            // IDs read back compare equal to IDs that were allocated earlier under the same name.
            return (Allocate(name));
        }

        #endregion

        #region Operators

        /// <summary>
        /// Compares two <see cref="ParticleDataID"/>s for equality.
        /// </summary>
        /// <param name="scid1">The first particle data ID.</param>
        /// <param name="scid2">The second particle data ID.</param>
        /// <returns>True if they are both the same, or false if not.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(ParticleDataID scid1, ParticleDataID scid2)
        {
            // Same rule as Equals: only the number is compared.
            return (scid1._id == scid2._id);
        }

        /// <summary>
        /// Compares two <see cref="ParticleDataID"/>s for inequality.
        /// </summary>
        /// <param name="scid1">The first particle data ID.</param>
        /// <param name="scid2">The second particle data ID.</param>
        /// <returns>True if they are not both the same, or false if they are.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(ParticleDataID scid1, ParticleDataID scid2)
        {
            // Same rule as Equals: only the number is compared.
            return (scid1._id != scid2._id);
        }

        /// <summary>
        /// Implicitly converts a <see cref="ParticleDataID"/> to a <see cref="uint"/>.
        /// </summary>
        /// <param name="scid">The particle data ID.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator uint(ParticleDataID scid)
        {
            // The raw number is only meaningful within the current process, because it depends on
            // allocation order.
            return (scid._id);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Backs the static EqualityComparer and Comparer, following the same rules as the instance
        /// methods.
        /// </summary>
        private class ParticleDataIDComparer : IEqualityComparer<ParticleDataID>, IComparer<ParticleDataID>
        {
            /// <summary>
            /// A singleton instance of this comparer.
            /// </summary>
            public static readonly ParticleDataIDComparer Instance = new ParticleDataIDComparer();

            /// <summary>
            /// Only the number is compared.
            /// </summary>
            public bool Equals(ParticleDataID x, ParticleDataID y)
            {
                return x._id == y._id;
            }

            /// <summary>
            /// The number itself, as in GetHashCode.
            /// </summary>
            public int GetHashCode(ParticleDataID obj)
            {
                return (int)obj._id;
            }

            public int Compare(ParticleDataID x, ParticleDataID y)
            {
                // Same wrapped subtraction as CompareTo, valid while IDs differ by less than 2^31.
                return (int)(x._id - y._id);
            }
        }

        #endregion
    }
}
