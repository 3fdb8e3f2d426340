using System.Runtime.CompilerServices;

namespace Ixmeno.Performance;

/// <summary>
/// A 2D grid kept in one flat array, row by row: cell (x, y) sits at x + y * Width. The indexer
/// returns a reference, so cells can be read and written in place.
/// </summary>
public class Fast2DArray<T>
{
    private readonly T[] _array;

    public int Width { get; }

    public int Height { get; }

    public Fast2DArray(int width, int height)
    {
        if (width < 0)
            throw new ArgumentOutOfRangeException(nameof(width));
        if (height < 0)
            throw new ArgumentOutOfRangeException(nameof(height));

        Width = width;
        Height = height;
        _array = new T[width * height];
    }

    /// <summary>
    /// Coordinates outside the grid throw IndexOutOfRangeException, even where the flat index
    /// would still be inside the array.
    /// </summary>
    public ref T this[int x, int y]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            if ((uint)x >= (uint)Width || (uint)y >= (uint)Height)
                throw new IndexOutOfRangeException();
            return ref _array[x + y * Width];
        }
    }
}
