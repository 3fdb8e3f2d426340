/*
 * Pools Dictionary instances through ObjectPool. The static constructor registers a factory and a
 * deinitializer that clears each dictionary when it is recycled. Alloc takes one from the pool and
 * Dispose returns it, so the instance must not be used after disposal.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace Ixmeno.Pooling;

public class TempDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDisposable
{
    private TempDictionary()
    {
    }

    public static TempDictionary<TKey, TValue> Alloc()
    {
        return ObjectPool<TempDictionary<TKey, TValue>>.Alloc();
    }

    static TempDictionary()
    {
        ObjectPool<TempDictionary<TKey, TValue>>.Allocator = () => new TempDictionary<TKey, TValue>();
        ObjectPool<TempDictionary<TKey, TValue>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempDictionary<TKey, TValue>>.Recycle(this);
    }
}
