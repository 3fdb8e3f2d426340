/*
 * Stores particle attributes in separate native buffers, one per data type and ID, all sized to a
 * shared capacity and indexed by particle. Callers obtain buffers lazily through GetParticleData.
 * AllocParticles and DeleteParticles keep every buffer in step and raise events so owners can
 * mirror the change. A flag flipped by DeallocUnused records which buffers were requested since
 * the last call, so buffers that stop being requested are freed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ixmeno.Diagnostics;

namespace Ixmeno.Particles
{
    public class ParticleSystemState : IDisposable
    {
        /// <summary>
        /// The number of ParticleDataType values. _dataByType has one slot per value, indexed by
        /// the type cast to int.
        /// </summary>
        private static readonly int TYPE_COUNT = Enum.GetValues(typeof(ParticleDataType)).Length;

        public int ParticleCount { get; private set; }
        public ParticleDeleteMode DeleteMode { get; set; }

        public event ParticlesAllocatedCallback? ParticlesAllocated;
        public event ParticlesDeletedCallback? ParticlesDeleted;

        private int _capacity;
        /// <summary>
        /// For each type, a sparse array indexed by ID. _allDatas lists the same buffers for
        /// iteration.
        /// </summary>
        private readonly ParticleData?[][] _dataByType = new ParticleData[TYPE_COUNT][];
        private readonly List<ParticleData> _allDatas = new List<ParticleData>();
        private bool _usedFlag = false;

        public ParticleSystemState(int initCapacity)
        {
            if (initCapacity <= 0) throw new ArgumentOutOfRangeException("initCapacity");
            _capacity = initCapacity;
        }

        public void Dispose()
        {
            for (int i = 0; i < _allDatas.Count; ++i) _allDatas[i].Dispose();
        }

        /// <summary>
        /// Returns the index of the first new particle. When the count exceeds capacity, capacity
        /// becomes double the new count: capacity 256 holding 250 particles, plus 10 more, grows to
        /// 520. New slots are zeroed explicitly, since reallocation does not clear them.
        /// </summary>
        public int AllocParticles(int count)
        {
            var start = ParticleCount;
            ParticleCount += count;
            if (ParticleCount > _capacity)
            {
                _capacity = ParticleCount * 2;
                for (var i = 0; i < _allDatas.Count; ++i)
                    _allDatas[i].ChangeCapacity(_capacity);
            }
            for (var i = 0; i < _allDatas.Count; ++i)
                _allDatas[i].InitData(start, count);
            ParticlesAllocated?.Invoke(this, count);
            return start;
        }

        /// <summary>
        /// Buffers are compacted before ParticleCount drops, because both delete routines need the
        /// old total.
        /// </summary>
        public void DeleteParticles(int startIndex, int count)
        {
            // Fast fills the hole from the end of the array, which reorders particles. KeepOrder
            // shifts everything after the range down.
            switch (DeleteMode)
            {
                case ParticleDeleteMode.Fast:
                    for (var i = 0; i < _allDatas.Count; ++i)
                        _allDatas[i].FastDeleteRange(startIndex, count, ParticleCount);
                    break;
                case ParticleDeleteMode.KeepOrder:
                    for (var i = 0; i < _allDatas.Count; ++i)
                        _allDatas[i].DeleteRange(startIndex, count, ParticleCount);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
            ParticleCount -= count;
            ParticlesDeleted?.Invoke(this, startIndex, count);
        }

        /// <summary>
        /// Returns a pointer to the buffer for this ID and type, creating it at the current
        /// capacity if needed. Angle is stored as Float and Color as Vector4, so each pair shares
        /// one buffer for the same ID. A pointer stays valid only until capacity grows, because
        /// growth reallocates.
        /// </summary>
        public unsafe void* GetParticleData(ParticleDataID id, ParticleDataType type)
        {
            switch (type)
            {
                case ParticleDataType.Angle: type = ParticleDataType.Float; break;
                case ParticleDataType.Color: type = ParticleDataType.Vector4; break;
            }
            // Locked because updaters running in parallel chunks may request buffers at the same
            // time.
            lock (_dataByType)
            {
                // get (and possibly allocate) metadata
                var listOfType = _dataByType[(int)type];
                var idInt = (uint)id;
                if (listOfType == null)
                {
                    // The first array for a type holds at least 8 IDs: ID 3 gives 8 slots, and ID
                    // 10 gives 20.
                    var allocSize = Math.Max(idInt * 2, 8);
                    listOfType = new ParticleData[(int)allocSize];
                    _dataByType[(int)type] = listOfType;
                }
                else if (idInt >= (ulong)listOfType.Length)
                {
                    // Growth doubles the requested ID, so ID 20 in a 20-slot array grows it to 40
                    // slots.
                    var newAllocSize = idInt * 2;
                    var newListOfType = new ParticleData[(int)newAllocSize];
                    Array.Copy(listOfType, newListOfType, listOfType.Length);
                    listOfType = newListOfType;
                    _dataByType[(int)type] = listOfType;
                }

                var pd = listOfType[(int)idInt];
                if (pd == null)
                {
                    pd = new ParticleData(type, id, _capacity);
                    listOfType[(int)idInt] = pd;
                    _allDatas.Add(pd);
                }

                // touch data
                pd.UsedFlag = _usedFlag;

                return pd.Pointer;
            }
        }


        /// <summary>
        /// Frees every buffer whose flag differs from the current one, which means every buffer not
        /// handed out by GetParticleData since the previous call.
        /// </summary>
        public void DeallocUnused()
        {
            _allDatas.RemoveAll(pd =>
            {
                if (pd.UsedFlag != _usedFlag)
                {
                    _dataByType[(int)pd.Type][(int)(uint)pd.ID]!.Dispose();
                    _dataByType[(int)pd.Type][(int)(uint)pd.ID] = null;
                    return true;
                }
                // Kept data keeps the current flag, which the flip below makes stale, so it must
                // be requested again to survive the next call.
                return false;
            });
            _usedFlag = !_usedFlag;
        }

        private class ParticleData : IDisposable
        {
            private const int ALIGNMENT = 16;

            public ParticleDataType Type { get; }
            public ParticleDataID ID { get; }
            public unsafe byte* Pointer { get; private set; }
            public bool UsedFlag { get; set; } = false;

            /// <summary>
            /// Allocates the type's SizeInBytes times capacity, aligned to ALIGNMENT, and zeroes
            /// all of it.
            /// </summary>
            public unsafe ParticleData(ParticleDataType type, ParticleDataID id, int capacity)
            {
                if (!Enum.IsDefined(type)) throw new InvalidEnumArgumentException("type", (int)type, typeof(ParticleDataType));
                if (capacity <= 0) throw new ArgumentOutOfRangeException("capacity");
                this.Type = type;
                this.ID = id;
                var size = type.SizeInBytes() * capacity;

                Pointer = (byte*)NativeMemory.AlignedAlloc((nuint)size, ALIGNMENT);
                Unsafe.InitBlock(Pointer, 0, (uint)size);
            }

            /// <summary>
            /// Frees the native buffer if Dispose was never called.
            /// </summary>
            ~ParticleData()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
            }

            private unsafe void Dispose(bool disposing)
            {
                if (disposing) GC.SuppressFinalize(this);
                NativeMemory.AlignedFree(Pointer);
                Pointer = null;
            }

            /// <summary>
            /// Keeps the existing bytes up to the smaller of the old and new sizes. Grown bytes
            /// hold no set values until InitData runs.
            /// </summary>
            public unsafe void ChangeCapacity(int newCapacity)
            {
                var typeSize = Type.SizeInBytes();
                var newSize = typeSize * newCapacity;
                Pointer = (byte*)NativeMemory.AlignedRealloc(Pointer, (nuint)newSize, ALIGNMENT);
            }

            public unsafe void InitData(int startIndex, int count)
            {
                var typeSize = Type.SizeInBytes();
                var size = count * typeSize;
                var p = Pointer + startIndex * typeSize;
                Unsafe.InitBlock(p, 0, (uint)size);
            }

            /// <summary>
            /// Shifts the tail after the deleted range down over it. With 10 particles, deleting 3
            /// from index 2 moves the 5 at indices 5 to 9 to indices 2 to 6.
            /// </summary>
            public unsafe void DeleteRange(int startIndex, int numToDelete, int totalParticles)
            {
                var count = totalParticles - startIndex - numToDelete;
                if (count > 0)
                {
                    var typeSize = Type.SizeInBytes();
                    var size = count * typeSize;
                    var p1 = Pointer + (startIndex * typeSize);
                    var p2 = Pointer + ((startIndex + numToDelete) * typeSize);
                    Unsafe.CopyBlock(p1, p2, (uint)size);
                }
            }

            /// <summary>
            /// Moves only as many particles from the end as were deleted, or fewer when the tail is
            /// shorter. With 10 particles, deleting 3 from index 2 moves indices 7 to 9 into 2 to
            /// 4; deleting the last 2 moves nothing.
            /// </summary>
            public unsafe void FastDeleteRange(int startIndex, int numToDelete, int totalParticles)
            {
                var count = Math.Min(totalParticles - startIndex - numToDelete, numToDelete);
                if (count > 0)
                {
                    var typeSize = Type.SizeInBytes();
                    var size = count * typeSize;
                    var p1 = Pointer + (startIndex * typeSize);
                    var p2 = Pointer + ((totalParticles - count) * typeSize);
                    Unsafe.CopyBlock(p1, p2, (uint)size);
                }
            }
        }
    }
}
