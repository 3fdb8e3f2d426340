using Ixmeno.Pooling;
using System.IO;

namespace Ixmeno.Network;

/// <summary>
/// The bytes of a message or packet. Pooled and reference counted: the creator holds the first reference and
/// the data returns to the pool when the last reference is released.
/// </summary>
/// <remarks>
/// The stream, reader and writer share one position.
/// </remarks>
public sealed class MessageData : ReferenceCounted
{
    private TempMemoryStream _stream = null!;

    static MessageData()
    {
        ObjectPool<MessageData>.Allocator = () => new();
        ObjectPool<MessageData>.NewBatchCount = 32;
    }

    private MessageData() { }

    /// <summary>
    /// Allocates data of the given length, filled with zeros.
    /// </summary>
    public static MessageData Alloc(int length)
    {
        var md = ObjectPool<MessageData>.Alloc();
        md._refCount = 1;
        md._stream = TempMemoryStream.Alloc();
        md._stream.SetLength(length);
        return md;
    }

    /// <summary>
    /// Allocates a copy of all of <paramref name="source"/>.
    /// </summary>
    public static MessageData Alloc(MessageData source)
    {
        return Alloc(source, 0, source.Length);
    }

    /// <summary>
    /// Allocates a copy of <paramref name="length"/> bytes of <paramref name="source"/>, starting at
    /// <paramref name="offset"/>.
    /// </summary>
    public static MessageData Alloc(MessageData source, int offset, int length)
    {
        var md = Alloc(length);
        System.Buffer.BlockCopy(source._stream.GetBuffer(), offset, md._stream.GetBuffer(), 0, length);
        return md;
    }

    /// <summary>
    /// Allocates a copy of the next <paramref name="length"/> bytes of <paramref name="source"/>, read from its
    /// current position, which moves past them.
    /// </summary>
    public static MessageData Alloc(Stream source, int length)
    {
        var md = Alloc(length);
        source.ReadExactly(md._stream.GetBuffer(), 0, length);
        return md;
    }

    protected override void Destroy()
    {
        _stream.Dispose();
        _stream = null!;
        ObjectPool<MessageData>.Recycle(this);
    }

    /// <summary>
    /// Gets the number of bytes.
    /// </summary>
    public int Length => (int)_stream.Length;

    /// <summary>
    /// Gets the stream holding the bytes; its buffer is available through <see cref="MemoryStream.GetBuffer"/>.
    /// </summary>
    public MemoryStream GetStream(bool resetPos = true)
    {
        if (resetPos)
        {
            _stream.Position = 0;
        }
        return _stream;
    }

    /// <summary>
    /// Gets a reader over the stream.
    /// </summary>
    public BinaryReader GetReader(bool resetPos = true)
    {
        GetStream(resetPos);
        return _stream.Reader;
    }

    /// <summary>
    /// Gets a writer over the stream.
    /// </summary>
    public BinaryWriter GetWriter(bool resetPos = true)
    {
        GetStream(resetPos);
        return _stream.Writer;
    }

    /// <summary>
    /// Writes all of the bytes to <paramref name="writer"/>, optionally preceded by their 7-bit encoded length.
    /// </summary>
    public void WriteTo(BinaryWriter writer, bool writeLength)
    {
        if (writeLength)
        {
            writer.Write7BitEncodedInt(Length);
        }
        writer.Write(_stream.GetBuffer(), 0, Length);
    }
}
