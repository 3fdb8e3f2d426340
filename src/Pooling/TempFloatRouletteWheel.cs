/*
 * Pools FloatRouletteWheel instances through ObjectPool. The static constructor registers a
 * factory and a deinitializer that clears each wheel when it is recycled. Alloc takes one from the
 * pool and Dispose returns it.
 */
using System.Runtime.CompilerServices;
using Ixmeno.Random;
namespace Ixmeno.Pooling;

public class TempFloatRouletteWheel<T> : FloatRouletteWheel<T>, IDisposable
{
    private TempFloatRouletteWheel()
    {
    }

    public static TempFloatRouletteWheel<T> Alloc()
    {
        return ObjectPool<TempFloatRouletteWheel<T>>.Alloc();
    }

    static TempFloatRouletteWheel()
    {
        ObjectPool<TempFloatRouletteWheel<T>>.Allocator = () => new TempFloatRouletteWheel<T>();
        ObjectPool<TempFloatRouletteWheel<T>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempFloatRouletteWheel<T>>.Recycle(this);
    }
}
