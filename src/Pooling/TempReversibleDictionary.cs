/*
 * Pools ReversibleDictionary instances through ObjectPool. The static constructor registers a
 * factory and a deinitializer that clears each dictionary when it is recycled. Alloc takes one
 * from the pool and Dispose returns it.
 */
using System.Runtime.CompilerServices;
using Ixmeno.Collections;
namespace Ixmeno.Pooling;

public class TempReversibleDictionary<TKey, TValue> : ReversibleDictionary<TKey, TValue>, IDisposable
{
    private TempReversibleDictionary()
    {
    }

    public static TempReversibleDictionary<TKey, TValue> Alloc()
    {
        return ObjectPool<TempReversibleDictionary<TKey, TValue>>.Alloc();
    }

    static TempReversibleDictionary()
    {
        ObjectPool<TempReversibleDictionary<TKey, TValue>>.Allocator = () => new TempReversibleDictionary<TKey, TValue>();
        ObjectPool<TempReversibleDictionary<TKey, TValue>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempReversibleDictionary<TKey, TValue>>.Recycle(this);
    }
}
