/*
 * Pools HashSet instances through ObjectPool. A deinitializer clears each set when it is recycled.
 * Alloc takes a set from the pool, optionally filling it from a sequence, and Dispose hands it
 * back.
 */
using System.Runtime.CompilerServices;
using Ixmeno.Collections;
namespace Ixmeno.Pooling;

public class TempHashSet<T> : HashSet<T>, IDisposable
{
    private TempHashSet()
    {
    }

    public static TempHashSet<T> Alloc()
    {
        return ObjectPool<TempHashSet<T>>.Alloc();
    }

    public static TempHashSet<T> Alloc(IEnumerable<T> copyFrom)
    {
        if (copyFrom is null)
        {
            throw new ArgumentNullException(nameof(copyFrom));
        }

        TempHashSet<T> t = Alloc();
        // The set was cleared when it was recycled, so after this it holds only copyFrom's
        // distinct items.
        t.AddRange(copyFrom);
        return t;
    }

    static TempHashSet()
    {
        ObjectPool<TempHashSet<T>>.Allocator = () => new TempHashSet<T>();
        ObjectPool<TempHashSet<T>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempHashSet<T>>.Recycle(this);
    }
}
