namespace Ixmeno.Pooling;

/// <summary>
/// A pooled box for one value, so a value can be handed on as an object without a new allocation.
/// </summary>
public class TempWrapper<T> : IDisposable
{
    public T Value { get; set; } = default!;

    private TempWrapper()
    {
    }

    public static TempWrapper<T> Alloc(T value)
    {
        TempWrapper<T> t = ObjectPool<TempWrapper<T>>.Alloc();
        t.Value = value;
        return t;
    }

    static TempWrapper()
    {
        ObjectPool<TempWrapper<T>>.Allocator = () => new TempWrapper<T>();
        ObjectPool<TempWrapper<T>>.Deinitializer = static obj =>
        {
            // The value is dropped on recycle, so the pool keeps nothing it referenced alive.
            obj.Value = default!;
        };
    }

    public void Dispose()
    {
        // Disposing returns this instance to the pool, so it must not be used afterwards.
        ObjectPool<TempWrapper<T>>.Recycle(this);
    }
}
