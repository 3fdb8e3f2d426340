/*
 * Pools List instances through ObjectPool, with a deinitializer that clears each list on recycle.
 * The Alloc overloads take a list from the pool and can fill it from a range of an IList, a whole
 * IList, or any sequence. Dispose hands the list back.
 */
using System.Runtime.CompilerServices;
namespace Ixmeno.Pooling;

public class TempList<T> : List<T>, IDisposable
{
    private TempList()
    {
    }

    public static TempList<T> Alloc()
    {
        return ObjectPool<TempList<T>>.Alloc();
    }

    public static TempList<T> Alloc(IList<T> copyFrom, int copyFromStartIndex, int count)
    {
        if (copyFrom is null)
        {
            throw new ArgumentNullException(nameof(copyFrom));
        }

        TempList<T> t = Alloc();
        // Capacity is raised to count before copying so the adds do not regrow the list. A pooled
        // list that is already larger keeps its larger capacity.
        t.Capacity = Mathx.Max(count, t.Capacity);

        for (int i = 0; i < count; ++i)
        {
            // Copies source indices copyFromStartIndex through copyFromStartIndex + count - 1. For
            // example, a start of 2 and a count of 3 copies indices 2, 3 and 4.
            t.Add(copyFrom[i + copyFromStartIndex]);
        }

        return t;
    }

    public static TempList<T> Alloc(IList<T> copyFrom)
    {
        if (copyFrom is null)
        {
            throw new ArgumentNullException(nameof(copyFrom));
        }

        return Alloc(copyFrom, 0, copyFrom.Count);
    }

    public static TempList<T> Alloc(IEnumerable<T> copyFrom)
    {
        if (copyFrom is null)
        {
            throw new ArgumentNullException(nameof(copyFrom));
        }

        TempList<T> t = Alloc();
        t.AddRange(copyFrom);
        return t;
    }

    static TempList()
    {
        ObjectPool<TempList<T>>.Allocator = () => new TempList<T>();
        ObjectPool<TempList<T>>.Deinitializer = static obj =>
        {
            obj.Clear();
        };
    }

    public void Dispose()
    {
        ObjectPool<TempList<T>>.Recycle(this);
    }
}
