/*
 * Pools IntRouletteWheel instances through ObjectPool. The static constructor registers a factory
 * and a deinitializer that clears each wheel on recycle. Alloc takes one from the pool and Dispose
 * returns it.
 */
using System.Runtime.CompilerServices;
using Ixmeno.Random;
namespace Ixmeno.Pooling;

public class TempIntRouletteWheel<T> : IntRouletteWheel<T>, IDisposable
{
    private TempIntRouletteWheel()
    {
    }

    public static TempIntRouletteWheel<T> Alloc()
    {
        return ObjectPool<TempIntRouletteWheel<T>>.Alloc();
    }

    static TempIntRouletteWheel()
    {
        ObjectPool<TempIntRouletteWheel<T>>.Allocator = () => new TempIntRouletteWheel<T>();
        ObjectPool<TempIntRouletteWheel<T>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempIntRouletteWheel<T>>.Recycle(this);
    }
}
