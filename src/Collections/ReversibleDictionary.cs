using System.Diagnostics.CodeAnalysis;

namespace Ixmeno.Collections;

/// <summary>
/// A one-to-one dictionary: each value belongs to a single key, so a key can also be found from
/// its value.
/// </summary>
public class ReversibleDictionary<TKey, TValue> : DictionaryBase<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> _forward = new();
    private readonly Dictionary<TValue, TKey> _reverse = new();

    public override int Count => _forward.Count;

    /// <summary>
    /// Setting a key replaces its old value. A value already held by another key throws.
    /// </summary>
    public override TValue this[TKey key]
    {
        get => _forward[key];
        set
        {
            if (_reverse.TryGetValue(value, out TKey? owner))
            {
                if (EqualityComparer<TKey>.Default.Equals(owner, key))
                    return;
                throw new ArgumentException("The value already belongs to another key.", nameof(value));
            }
            if (_forward.TryGetValue(key, out TValue? old))
                _reverse.Remove(old);
            _forward[key] = value;
            _reverse.Add(value, key);
        }
    }

    public override bool Remove(TKey key)
    {
        if (!_forward.Remove(key, out TValue? value))
            return false;
        _reverse.Remove(value);
        return true;
    }

    public override void Clear()
    {
        _forward.Clear();
        _reverse.Clear();
    }

    public override bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) => _forward.TryGetValue(key, out value);

    public override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _forward.GetEnumerator();
}
