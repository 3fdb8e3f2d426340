using System.Collections;

namespace Ixmeno.Collections;

/// <summary>
/// Base for collections that define only Count, Add, Remove, Clear and enumeration; the other
/// ICollection members are built on those.
/// </summary>
public abstract class CollectionBase<T> : ICollection<T>
{
    public abstract int Count { get; }

    public bool IsReadOnly => false;

    public abstract void Add(T item);

    public void AddRange(IEnumerable<T> items)
    {
        if (items == null)
            throw new ArgumentNullException(nameof(items));

        foreach (T item in items)
            Add(item);
    }

    public abstract void Clear();

    /// <summary>
    /// Walks the enumeration with the default equality comparer.
    /// </summary>
    public virtual bool Contains(T item)
    {
        var comparer = EqualityComparer<T>.Default;
        foreach (T x in this)
        {
            if (comparer.Equals(x, item))
                return true;
        }
        return false;
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        if (array == null)
            throw new ArgumentNullException(nameof(array));
        if (arrayIndex < 0 || arrayIndex + Count > array.Length)
            throw new ArgumentOutOfRangeException(nameof(arrayIndex));

        foreach (T item in this)
            array[arrayIndex++] = item;
    }

    public abstract bool Remove(T item);

    public abstract IEnumerator<T> GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
