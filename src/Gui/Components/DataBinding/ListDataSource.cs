/*
 * Mirrors a private List<T> and reports every change through CollectionChanged, so bound widgets
 * can follow along. Each mutating call changes the list first and only then raises Replace, Add,
 * Remove or Reset with the affected item and index. Add goes through Insert, and Remove goes
 * through RemoveAt, so each change is reported exactly once. Reads pass straight to the list.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Ixmeno.Gui.Components.DataBinding;

/// <summary>
/// A list that reports each change, so widgets bound to it follow along.
/// </summary>
public class ListDataSource<T> : IList<T>, IDataSource<T>
{
    readonly List<T> _items;

    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    public ListDataSource()
    {
        _items = new List<T>();
    }

    public T this[int index]
    {
        get => _items[index];
        set
        {
            // The old item is read before it is overwritten, so the Replace event can report both
            // values.
            T oldItem = _items[index];
            _items[index] = value;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem, index));
        }
    }

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    /// <summary>
    /// Inserting at Count gives Add its index: with three items, the new item is reported at index
    /// 3.
    /// </summary>
    public void Add(T item) => Insert(_items.Count, item);

    public void Insert(int index, T item)
    {
        _items.Insert(index, item);
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
    }

    public bool Remove(T item)
    {
        int index = _items.IndexOf(item);
        // An absent item returns false and raises no event. Only the first equal item is removed.
        if(index < 0)
            return false;
        RemoveAt(index);
        return true;
    }

    public void RemoveAt(int index)
    {
        // An out-of-range index throws here, before the list changes or any event is raised.
        T item = _items[index];
        _items.RemoveAt(index);
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
    }

    public void Clear()
    {
        _items.Clear();
        // Reset carries no items and is raised even when the list was already empty.
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public bool Contains(T item) => _items.Contains(item);

    public int IndexOf(T item) => _items.IndexOf(item);

    public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
