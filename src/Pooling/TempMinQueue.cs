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
            // Cleared before the comparer is reset, so no leftover item is reordered by the
            // default ordering; the next plain Alloc gets that ordering.
            obj.Clear();
            obj.Comparer = Comparer<T>.Default;
        };
    }

    public void Dispose()
    {
        ObjectPool<TempMinQueue<T>>.Recycle(this);
    }
}
