using System.Collections;

namespace Ixmeno.Collections;

/// <summary>
/// Holds its items through weak references, so it never keeps one alive. Enumeration yields only
/// the items still alive. Not thread safe: callers lock the instance themselves.
/// </summary>
public class WeakCollection<T> : IEnumerable<T>, IDisposable where T : class
{
    private readonly List<WeakReference<T>> _items;
    private readonly bool _autoReclaim;

    public WeakCollection() : this(4, true)
    {
    }

    /// <summary>
    /// With autoReclaim, an Add into a full list first drops the entries whose items are gone, so
    /// the list grows only when live items need the room.
    /// </summary>
    public WeakCollection(int capacity, bool autoReclaim)
    {
        _items = new List<WeakReference<T>>(capacity);
        _autoReclaim = autoReclaim;
    }

    public void Add(T item)
    {
        if (item == null)
            throw new ArgumentNullException(nameof(item));

        if (_autoReclaim && _items.Count == _items.Capacity)
            _items.RemoveAll(static w => !w.TryGetTarget(out _));

        _items.Add(new WeakReference<T>(item));
    }

    /// <summary>
    /// Removes the first entry holding this very instance.
    /// </summary>
    public bool Remove(T item)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i].TryGetTarget(out T? target) && ReferenceEquals(target, item))
            {
                _items.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i].TryGetTarget(out T? item))
                yield return item;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Drops every entry.
    /// </summary>
    public void Dispose()
    {
        _items.Clear();
    }
}
