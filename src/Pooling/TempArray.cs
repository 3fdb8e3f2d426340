using System.Runtime.CompilerServices;
namespace Ixmeno.Pooling;

public class TempArray<T> : IDisposable
{
    private static readonly Dictionary<int, Stack<TempArray<T>>> s_exactPools = new();
    private static readonly Stack<TempArray<T>> s_minPools = new();

    private T[] _array;
    private readonly bool _isExact;

    public T[] Array => _array;

    private TempArray(int length, bool isExact)
    {
        _array = new T[length];
        _isExact = isExact;
    }

    // All arrays allocated by the 'exact' methods have exactly the requested length, and are pooled per length.
    // This means that you are guaranteed to be the sole accessor of this array until it gets released (disposed).
    // This should NOT be used for arrays that will be surfaced beyond use inside a single method as a local variable and then disposed. i.e. put them in 'statically/lexically scoped' data structures like List<TempArray<T>>
    public static TempArray<T> AllocExact(int length, out T[] array)
    {
        Stack<TempArray<T>> pool;
        // The dictionary of per-length stacks is guarded by its own lock, and each stack has a
        // separate lock so different lengths do not block each other.
        lock (s_exactPools)
        {
            if (!s_exactPools.TryGetValue(length, out pool!))
            {
                s_exactPools.Add(length, pool = new Stack<TempArray<T>>());
            }
        }

        lock (pool)
        {
            if (pool.Count > 0)
            {
                TempArray<T> exactTempArray = pool.Pop();
                array = exactTempArray._array;
                return exactTempArray;
            }
        }

        // An empty pool for this length allocates a new array. It joins the pool only when
        // disposed.
        var nextExactTempArray = new TempArray<T>(length, true);
        array = nextExactTempArray._array;
        return nextExactTempArray;
    }

    public static TempArray<T> AllocExact(T[] copyFrom, int copyFromStartIndex, int length, out T[] array)
    {
        if (copyFrom is null)
        {
            throw new ArgumentNullException(nameof(copyFrom));
        }

        TempArray<T> tempArray = AllocExact(length, out array);
        // The array is not cleared beyond what Dispose did, so Array.Copy's range rules for
        // copyFrom apply.
        System.Array.Copy(copyFrom, copyFromStartIndex, tempArray.Array, 0, length);
        return tempArray;
    }

    public static TempArray<T> AllocExact(T[] copyFrom, out T[] array)
    {
        if (copyFrom is null)
        {
            throw new ArgumentNullException(nameof(copyFrom));
        }

        TempArray<T> tempArray = AllocExact(copyFrom.Length, out array);
        copyFrom.CopyTo(tempArray.Array, 0);
        return tempArray;
    }

    public static TempArray<T> AllocExact(int length) => AllocExact(length, out _);

    public static TempArray<T> AllocExact(T[] copyFrom, int copyFromStartIndex, int length) =>
        AllocExact(copyFrom, copyFromStartIndex, length, out _);

    public static TempArray<T> AllocExact(T[] copyFrom) => AllocExact(copyFrom, out _);

    // All the 'min' methods are not guaranteed any particular exact size and may reuse a pooled array that is larger than the requested length.
    // This means that you must always ask for the length() of the array that gets returned, which should never be less than the requested length.
    // This should not be used for arrays that will be surfaced beyond use inside a single method as a local variable and then disposed. i.e. put them in 'statically/lexically scoped' data structures like List<TempArray<T>>
    public static TempArray<T> AllocMin(int length, out T[] array)
    {
        TempArray<T>? tempArray = null;

        lock (s_minPools)
        {
            if (s_minPools.Count > 0)
            {
                // Any pooled min array is reused regardless of size, then grown if it is too
                // short.
                tempArray = s_minPools.Pop();
            }
        }

        if (tempArray is null)
        {
            tempArray = new TempArray<T>(length, false);
        }
        else
        {
            // The pooled array is grown only when it is shorter than length; the growth factor 2
            // may make it bigger still. The field is replaced, so a previously returned array
            // reference is stale.
            Util.EnsureCapacity(ref tempArray._array, length, false, 2f);
        }

        array = tempArray._array;
        return tempArray;
    }

    public static TempArray<T> AllocMin(T[] copyFrom, int copyFromStartIndex, int length, out T[] array)
    {
        if (copyFrom is null)
        {
            throw new ArgumentNullException(nameof(copyFrom));
        }

        TempArray<T> tempArray = AllocMin(length, out array);
        System.Array.Copy(copyFrom, copyFromStartIndex, tempArray.Array, 0, length);
        return tempArray;
    }

    public static TempArray<T> AllocMin(T[] copyFrom, out T[] array)
    {
        if (copyFrom is null)
        {
            throw new ArgumentNullException(nameof(copyFrom));
        }

        TempArray<T> tempArray = AllocMin(copyFrom.Length, out array);
        copyFrom.CopyTo(tempArray.Array, 0);
        return tempArray;
    }

    public static TempArray<T> AllocMin(int length) => AllocMin(length, out _);

    public static TempArray<T> AllocMin(T[] copyFrom, int copyFromStartIndex, int length) =>
        AllocMin(copyFrom, copyFromStartIndex, length, out _);

    public static TempArray<T> AllocMin(T[] copyFrom) => AllocMin(copyFrom, out _);

    public void Dispose()
    {
        // The array is cleared first so pooled arrays hold no references and the next user sees
        // default values.
        System.Array.Clear(_array, 0, _array.Length);

        if (_isExact)
        {
            Stack<TempArray<T>> pool;
            lock (s_exactPools)
            {
                // An exact array goes back under its own length, which AllocExact keeps unchanged.
                if (!s_exactPools.TryGetValue(_array.Length, out pool!))
                {
                    s_exactPools.Add(_array.Length, pool = new Stack<TempArray<T>>());
                }
            }

            lock (pool)
            {
                pool.Push(this);
            }
        }
        else
        {
            lock (s_minPools)
            {
                s_minPools.Push(this);
            }
        }
    }
}
