/*
 * Pools Stack instances through ObjectPool. A deinitializer empties each stack when it is
 * recycled. Alloc takes one from the pool and Dispose returns it.
 */
using System.Runtime.CompilerServices;
namespace Ixmeno.Pooling;

public class TempStack<T> : Stack<T>, IDisposable
{
    private TempStack()
    {
    }

    public static TempStack<T> Alloc()
    {
        return ObjectPool<TempStack<T>>.Alloc();
    }

    static TempStack()
    {
        ObjectPool<TempStack<T>>.Allocator = () => new TempStack<T>();
        ObjectPool<TempStack<T>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempStack<T>>.Recycle(this);
    }
}
