using System.Runtime.CompilerServices;

namespace Ixmeno.Performance;

/// <summary>
/// A 3D grid kept in one flat array: cell (i, x, y) sits at i + (x + y * Height) * Width, so the
/// Width entries of one (x, y) lie next to each other. The indexer returns a reference.
/// </summary>
public class Fast3DArray<T>
{
    /// <summary>
    /// The backing array, for operations over every element at once.
    /// </summary>
    public T[] InternalArray { get; }

    public int Width { get; }

    public int Height { get; }

    public int Depth { get; }

    public Fast3DArray(int width, int height, int depth)
    {
        if (width < 0)
            throw new ArgumentOutOfRangeException(nameof(width));
        if (height < 0)
            throw new ArgumentOutOfRangeException(nameof(height));
        if (depth < 0)
            throw new ArgumentOutOfRangeException(nameof(depth));

        Width = width;
        Height = height;
        Depth = depth;
        InternalArray = new T[width * height * depth];
    }

    public ref T this[int i, int x, int y]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            if ((uint)i >= (uint)Width || (uint)x >= (uint)Height || (uint)y >= (uint)Depth)
                throw new IndexOutOfRangeException();
            return ref InternalArray[i + (x + y * Height) * Width];
        }
    }
}
