/*
 * Pools MemoryStream instances that carry a BinaryWriter and a BinaryReader, built once per
 * instance. Dispose(bool) recycles the stream through ObjectPool instead of closing it. The
 * deinitializer rewinds the stream and truncates it to empty.
 */
using System.IO;
using System.Runtime.CompilerServices;
namespace Ixmeno.Pooling;

public class TempMemoryStream : MemoryStream
{
    private TempMemoryStream()
    {
        // Both wrap this stream, so they keep working across reuse because disposal never closes
        // it.
        this.Writer = new BinaryWriter(this);
        this.Reader = new BinaryReader(this);
    }

    protected override void Dispose(bool disposing)
    {
        ObjectPool<TempMemoryStream>.Recycle(this);
    }

    public static TempMemoryStream Alloc()
    {
        return ObjectPool<TempMemoryStream>.Alloc();
    }

    public BinaryWriter Writer { get; }
    public BinaryReader Reader { get; }

    static TempMemoryStream()
    {
        ObjectPool<TempMemoryStream>.Allocator = () =>
        {
            return new TempMemoryStream();
        };

        ObjectPool<TempMemoryStream>.Deinitializer = static obj =>
        {
            obj.Position = 0;
            obj.SetLength(0);
        };
    }
}
