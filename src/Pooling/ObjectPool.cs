using System.Diagnostics.CodeAnalysis;
using Ixmeno.Performance;
namespace Ixmeno.Pooling;

/**
 * A fixed size pool that can only support concurrent takes and puts,
 * but has no guarantee about the size or any ordering of objects or where they are stored (and will be lost if this object is de-allocated),
 * but still supports concurrency, disregarding any threading errors such as a take-put collision on the last placed object.
 * This data structure may serve as an 'backing store' stored as a member of a more complex data structure
 * that does have mutex locks for operations (such as take, add, remove, clear, etc.).
 */
public class FixedSizePool<T> where T : class
{
    private readonly T[] _objects;

    /// <summary>
    /// This is the slot of the most recently stored object, and -1 means empty. Takers claim a slot
    /// by decrementing it with CompareExchange.
    /// </summary>
    private volatile int _nextAvailableIndex = -1;

    private int _count;

    public int Capacity => _objects.Length;

    public int Count => _count;

    public FixedSizePool(int capacity)
    {
        _objects = new T[capacity];
    }

    /** Contiguously copies objects from takeFrom to this until this is full; other threads may still be putting objects into takeFrom, and what doesn't fit is left to the garbage collector. */
    public FixedSizePool(int capacity, FixedSizePool<T> takeFrom) : this(capacity)
    {
        // Objects are packed from index 0 in the order they are taken, whatever slots they held
        // before.
        while (_nextAvailableIndex < _objects.Length - 1 && takeFrom.TryTake(out T? obj))
        {
            int index = ++_nextAvailableIndex;
            _objects[index] = obj;
            ++_count;
        }
    }

    public bool TryPeek([MaybeNullWhen(false)] out T obj)
    {
        int nextAvailableIndex;
        do
        {
            nextAvailableIndex = _nextAvailableIndex;
            if (nextAvailableIndex < 0)
            {
                obj = null;
                return false;
            }
        } while ((obj = _objects[nextAvailableIndex]) == null);

        return true;
    }

    /** Returns whether the operation successfully found an object. */
    public bool TryTake([MaybeNullWhen(false)] out T obj)
    {
        int nextAvailableIndex;
        do
        {
            nextAvailableIndex = _nextAvailableIndex;
        } while (nextAvailableIndex >= 0
                 && Interlocked.CompareExchange(ref _nextAvailableIndex, nextAvailableIndex - 1, nextAvailableIndex)
                 != nextAvailableIndex);

        if (nextAvailableIndex >= 0)
        {
            // After the claim the slot may not be filled yet by a concurrent put, so the loop
            // spins until it swaps out a non-null object.
            do
            {
                ref var safeObj = ref _objects[nextAvailableIndex];
                obj = Interlocked.Exchange(ref safeObj, null);
            } while (obj == null);

            Interlocked.Decrement(ref _count);

            return true;
        }
        else
        {
            obj = null;
            return false;
        }
    }

    /** Returns false when the pool is full. */
    public bool TryPut(T obj)
    {
        int nextAvailableIndex;
        do
        {
            nextAvailableIndex = _nextAvailableIndex;
            if (nextAvailableIndex >= _objects.Length - 1)
            {
                return false;
            }
        } while (Interlocked.CompareExchange(ref _nextAvailableIndex, nextAvailableIndex + 1, nextAvailableIndex)
                 != nextAvailableIndex);

        // The claimed slot may still hold an object that a concurrent take has claimed but not
        // yet swapped out, so the loop spins until the slot is empty.
        ref var slot = ref _objects[nextAvailableIndex + 1];
        while (Interlocked.CompareExchange(ref slot, obj, null) != null)
        {
        }

        Interlocked.Increment(ref _count);

        return true;
    }
}

public static class ObjectPool<T> where T : class
{
    /// <summary>
    /// A fixed size pool, works best when you know the maximum number of objects you will need at once to check out.
    /// </summary>
    private static volatile FixedSizePool<T> s_pool = new(8);

    private static readonly LockObject s_resizeLock = new();


    public static Allocator<T>? Allocator;
    public static Initializer<T>? Initializer;
    public static Deinitializer<T>? Deinitializer;

    public static int NewBatchCount = 1;


    public static T Alloc()
    {
        if (Allocator is null)
        {
            throw new InvalidOperationException(
                $"Must first set the static {nameof(Allocator)} property before calling {nameof(Alloc)}().");
        }

        T instance;
        // Pooled objects get the Initializer again but never the Allocator.
        if (!s_pool.TryTake(out instance!))
        {
            // A miss allocates NewBatchCount objects in total: the extra ones go into the pool and
            // the last is returned. 1 means no batching.
            for (int i = 1; i < NewBatchCount; ++i)
            {
                Recycle(Allocator()); // Don't need to clean since a new instance is fresh
            }

            instance = Allocator();
        }

        Initializer?.Invoke(ref instance);

        return instance;
    }

    public static void Recycle(T obj)
    {
        if (obj is null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        // The Deinitializer runs before the object is pooled, so the next Alloc sees it reset.
        Deinitializer?.Invoke(obj);

        if (!s_pool.TryPut(obj))
        {
            lock (s_resizeLock)
            {
                // This is checked again under the lock because another thread may have already
                // grown the pool.
                if (!s_pool.TryPut(obj))
                {
                    // Capacity doubles, 8 then 16 then 32, and existing objects are moved into the
                    // new pool until it is full.
                    var newPool = new FixedSizePool<T>(s_pool.Capacity * 2, s_pool);

                    // Attempt to put the object onto the new pool immediately after backfilling it from our old pool, to avoid a lock-spin/busy-loop on TryPut() if another thread
                    // sets s_pool before we do.
                    _ = newPool.TryPut(obj);

                    // The field is volatile, so other threads see the fully filled pool once it is
                    // published.
                    s_pool = newPool;
                }
            }
        }
    }
}
