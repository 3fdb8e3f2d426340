/*
 * Pools ConcurrentDictionary instances through ObjectPool. The static constructor registers a
 * factory and a deinitializer that empties each dictionary as it is recycled. Alloc takes one from
 * the pool, and Dispose hands it back, so the instance must not be touched after disposal.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
namespace Ixmeno.Pooling;

public class TempConcurrentDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>, IDisposable
{
    private TempConcurrentDictionary()
    {
    }

    public static TempConcurrentDictionary<TKey, TValue> Alloc()
    {
        return ObjectPool<TempConcurrentDictionary<TKey, TValue>>.Alloc();
    }

    static TempConcurrentDictionary()
    {
        ObjectPool<TempConcurrentDictionary<TKey, TValue>>.Allocator = () => new TempConcurrentDictionary<TKey, TValue>();
        ObjectPool<TempConcurrentDictionary<TKey, TValue>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempConcurrentDictionary<TKey, TValue>>.Recycle(this);
    }
}
