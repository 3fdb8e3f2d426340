/*
 * Lends out reusable StringBuilders from a shared object pool. Each one comes in a wrapper, and
 * disposing the wrapper clears the builder and gives it back to the pool.
 */
using System.Text;
namespace Ixmeno.Pooling;

public class TempStringBuilder : IDisposable
{
    public StringBuilder StringBuilder { get; } = new();

    private TempStringBuilder()
    {
    }

    public static TempStringBuilder Alloc()
    {
        return ObjectPool<TempStringBuilder>.Alloc();
    }

    public static TempStringBuilder Alloc(out StringBuilder builder)
    {
        TempStringBuilder t = Alloc();
        builder = t.StringBuilder;
        return t;
    }

    /// <summary>
    /// The builder starts with initial as its text.
    /// </summary>
    public static TempStringBuilder Alloc(string initial, out StringBuilder builder)
    {
        TempStringBuilder t = Alloc(out builder);
        builder.Append(initial);
        return t;
    }

    /// <summary>
    /// This runs before the first Alloc touches the pool, so the pool always has its allocator and
    /// clearing step by then.
    /// </summary>
    static TempStringBuilder()
    {
        ObjectPool<TempStringBuilder>.Allocator = () => new TempStringBuilder();
        ObjectPool<TempStringBuilder>.Deinitializer = static obj =>
        {
            // Clear keeps capacity, so pooled builders hold on to their largest buffer.
            obj.StringBuilder.Clear();
        };
    }

    public static implicit operator StringBuilder(TempStringBuilder t) => t.StringBuilder;

    /// <summary>
    /// After this the builder may be handed out again, so neither it nor any builder taken from it
    /// may be used.
    /// </summary>
    public void Dispose()
    {
        ObjectPool<TempStringBuilder>.Recycle(this);
    }
}
