/*
 * Searches, copying and enumeration read through Count and the indexer at every step; nothing
 * checks for changes, so a list changed mid-enumeration is read as it then stands.
 */
using System.Collections;

namespace Ixmeno.Collections;

/// <summary>
/// Base for lists that define only Count, the indexer, Insert and RemoveAt; every other change
/// goes through Insert and RemoveAt, so their side effects always run.
/// </summary>
public abstract class ListBase<T> : IList<T>, IReadOnlyList<T>
{
    public abstract int Count { get; }

    public bool IsReadOnly => false;

    public abstract T this[int index] { get; set; }

    public abstract void Insert(int index, T item);

    public abstract void RemoveAt(int index);

    public virtual void Add(T item)
    {
        // Inserting at Count appends: with 3 items, Insert(3, item) puts it last.
        Insert(Count, item);
    }

    /// <summary>
    /// Removes from the end, one item at a time.
    /// </summary>
    public virtual void Clear()
    {
        while (Count > 0)
            RemoveAt(Count - 1);
    }

    public virtual void RemoveRange(int index, int count)
    {
        // With Count 5, index 2 and count 3 pass since 2 + 3 = 5; count 4 throws, and count 0
        // removes nothing.
        if (index < 0 || count < 0 || index + count > Count)
            throw new ArgumentOutOfRangeException(nameof(count));

        // Going back to front keeps the indices still to be removed from shifting: index 1, count
        // 2 removes 2, then 1.
        for (int i = index + count - 1; i >= index; i--)
            RemoveAt(i);
    }

    public virtual int IndexOf(T item)
    {
        var comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < Count; i++)
        {
            if (comparer.Equals(this[i], item))
                return i;
        }
        return -1;
    }

    public virtual bool Contains(T item) => IndexOf(item) >= 0;

    public virtual bool Remove(T item)
    {
        // Only the first equal item is removed, found with the default equality comparer.
        int index = IndexOf(item);
        if (index < 0)
            return false;
        RemoveAt(index);
        return true;
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        if (array == null)
            throw new ArgumentNullException(nameof(array));
        if (arrayIndex < 0 || arrayIndex + Count > array.Length)
            throw new ArgumentOutOfRangeException(nameof(arrayIndex));

        for (int i = 0; i < Count; i++)
            array[arrayIndex + i] = this[i];
    }

    public virtual IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < Count; i++)
            yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
