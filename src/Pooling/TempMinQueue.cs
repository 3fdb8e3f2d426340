using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixmeno.Collections;
namespace Ixmeno.Pooling;

public class TempMinQueue<T> : MinQueue<T>, IDisposable
{
    private TempMinQueue()
    {
    }

    public static TempMinQueue<T> Alloc()
    {
        return ObjectPool<TempMinQueue<T>>.Alloc();
    }

    public static TempMinQueue<T> Alloc(IComparer<T> comparer)
    {
        if (comparer is null)
        {
            throw new ArgumentNullException(nameof(comparer));
        }

        TempMinQueue<T> t = Alloc();
        // A custom comparer lasts only until recycle, when the default comparer is restored.
        t.Comparer = comparer;
        return t;
    }

    static TempMinQueue()
    {
        ObjectPool<TempMinQueue<T>>.Allocator = () => new TempMinQueue<T>();
        ObjectPool<TempMinQueue<T>>.Deinitializer = static obj =>
        {
            // The comparer is reset before Clear, so the next plain Alloc gets the default
            // ordering.
            obj.Comparer = Comparer<T>.Default;
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempMinQueue<T>>.Recycle(this);
    }
}
