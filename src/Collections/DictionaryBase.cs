using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Ixmeno.Collections;

/// <summary>
/// Base for dictionaries that define only Count, the indexer, Remove, Clear, TryGetValue and
/// enumeration; Add, ContainsKey, Keys, Values and the pair members are built on those.
/// </summary>
public abstract class DictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
{
    public abstract int Count { get; }

    public bool IsReadOnly => false;

    public abstract TValue this[TKey key] { get; set; }

    public abstract bool Remove(TKey key);

    public abstract void Clear();

    public abstract bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value);

    public abstract IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator();

    /// <summary>
    /// A snapshot of the keys, in enumeration order.
    /// </summary>
    public virtual ICollection<TKey> Keys => new ReadOnlyCollection<TKey>(this.Select(p => p.Key).ToList());

    /// <summary>
    /// A snapshot of the values, in enumeration order.
    /// </summary>
    public virtual ICollection<TValue> Values => new ReadOnlyCollection<TValue>(this.Select(p => p.Value).ToList());

    /// <summary>
    /// Throws when the key is already present, as Dictionary does.
    /// </summary>
    public virtual void Add(TKey key, TValue value)
    {
        if (ContainsKey(key))
            throw new ArgumentException("An item with the same key has already been added.", nameof(key));
        this[key] = value;
    }

    public virtual bool ContainsKey(TKey key) => TryGetValue(key, out _);

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    public bool Contains(KeyValuePair<TKey, TValue> item) =>
        TryGetValue(item.Key, out TValue? value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);

    public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        if (array == null)
            throw new ArgumentNullException(nameof(array));
        if (arrayIndex < 0 || arrayIndex + Count > array.Length)
            throw new ArgumentOutOfRangeException(nameof(arrayIndex));

        foreach (var pair in this)
            array[arrayIndex++] = pair;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
