/*
 * Pools Queue instances through ObjectPool. A deinitializer empties each queue when it is
 * recycled. Alloc takes one from the pool and Dispose returns it.
 */
using System.Runtime.CompilerServices;
namespace Ixmeno.Pooling;

public class TempQueue<T> : Queue<T>, IDisposable
{
    private TempQueue()
    {
    }

    public static TempQueue<T> Alloc()
    {
        return ObjectPool<TempQueue<T>>.Alloc();
    }

    static TempQueue()
    {
        ObjectPool<TempQueue<T>>.Allocator = () => new TempQueue<T>();
        ObjectPool<TempQueue<T>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempQueue<T>>.Recycle(this);
    }
}
