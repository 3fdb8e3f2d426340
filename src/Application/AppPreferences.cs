using System.Collections.Generic;
using System.Reflection;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Application;

/// <summary>
/// Represents an application-wide global set of preferences (like a dictionary).
/// Can be serialized.
/// </summary>
public class AppPreferences : IDictionary<string, object?>, IObjectTextSerializable, IObjectTextContentDeserializable
{
    /// <summary>
    /// Values are untyped; the typed getters check the runtime type at read time.
    /// </summary>
    private readonly Dictionary<string, object?> _prefs = new();

    /// <summary>
    /// Gets the number of elements in AppPreferences.
    /// </summary>
    public int Count => _prefs.Count;

    bool ICollection<KeyValuePair<string, object?>>.IsReadOnly => false;

    object? IDictionary<string, object?>.this[string key] { get => _prefs[key]; set => _prefs[key] = value; }

    ICollection<string> IDictionary<string, object?>.Keys => _prefs.Keys;
    /// <summary>
    /// Gets the collection of keys in AppPreferences.
    /// </summary>
    public Dictionary<string, object?>.KeyCollection Keys => _prefs.Keys;

    ICollection<object?> IDictionary<string, object?>.Values => _prefs.Values;

    /// <summary>
    /// Sets the current value associated with a key.
    /// </summary>
    public void Set(string key, object? value)
    {
        _prefs[key] = value;
    }

    void IDictionary<string, object?>.Add(string key, object? value)
    {
        _prefs.Add(key, value);
    }

    void ICollection<KeyValuePair<string, object?>>.Add(KeyValuePair<string, object?> item)
    {
        _prefs.Add(item.Key, item.Value);
    }

    /// <summary>
    /// Removes the value with the specified key from AppPreferences.
    /// Returns true if the element is successfully found and removed; otherwise, false.
    /// </summary>
    public bool Remove(string key)
    {
        return _prefs.Remove(key);
    }

    bool ICollection<KeyValuePair<string, object?>>.Remove(KeyValuePair<string, object?> item)
    {
        if (_prefs.TryGetValue(item.Key, out var val) && Equals(val, item.Value))
        {
            _prefs.Remove(item.Key);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removes all elements from AppPreferences.
    /// </summary>
    public void Clear()
    {
        _prefs.Clear();
    }

    /// <summary>
    /// Returns an enumerator that iterates through AppPreferences.
    /// </summary>
    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _prefs.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Determines whether AppPreferences contains the specified key.
    /// </summary>
    public bool ContainsKey(string key) => _prefs.ContainsKey(key);
    bool ICollection<KeyValuePair<string, object?>>.Contains(KeyValuePair<string, object?> item) => _prefs.TryGetValue(item.Key, out var val) && Equals(val, item.Value);

    /// <summary>
    /// Gets the value associated with the specified key.
    /// </summary>
    /// <param name="key">The key of the value to get.</param>
    /// <exception cref="KeyNotFoundException">key not found</exception>
    public object? Get(string key)
    {
        return _prefs[key];
    }

    /// <summary>
    /// Gets the value associated with the specified key, using defaultValue when not found.
    /// </summary>
    /// <param name="key">The key of the value to get.</param>
    /// <param name="defaultValue">The value to set and use if key is not found.</param>
    public object? Get(string key, object? defaultValue)
    {
        if (_prefs.TryGetValue(key, out var val))
            return val;
        // A missing key is stored with the default, so later reads and serialization see it.
        Set(key, defaultValue);
        return defaultValue;
    }

    /// <summary>
    /// Gets the value associated with the specified key.
    /// </summary>
    /// <typeparam name="T">The type of the value to get out.</typeparam>
    /// <param name="key">The key of the value to get.</param>
    /// <exception cref="KeyNotFoundException">key not found</exception>
    public T Get<T>(string key)
    {
        var val = _prefs[key];
        // Null counts as a match only for reference and nullable types; for a non-nullable value
        // type a null value throws. A wrong type also throws KeyNotFoundException, not
        // InvalidCastException.
        if (val is T || (val is null && !typeof(T).IsValueType))
            return (T)val!;
        throw new KeyNotFoundException($"The value associated with key '{key}' is not of type '{typeof(T)}'.");
    }

    /// <summary>
    /// Gets the value associated with the specified key, using defaultValue when not found.
    /// </summary>
    /// <typeparam name="T">The type of the value to get.</typeparam>
    /// <param name="key">The key of the value to get.</param>
    /// <param name="defaultValue">The value to set and use if key is not found.</param>
    public T Get<T>(string key, T defaultValue)
    {
        if (_prefs.TryGetValue(key, out var val))
        {
            // A value of the wrong type is replaced by the default, not only a missing key.
            if (val is T || (val is null && !typeof(T).IsValueType))
                return (T)val!;
        }

        Set(key, defaultValue);
        return defaultValue;
    }

    /// <summary>
    /// Gets the value associated with the specified key, using defaultValueGenerator when not found.
    /// </summary>
    /// <typeparam name="T">The type of the value to get.</typeparam>
    /// <param name="key">The key of the value to get.</param>
    /// <param name="defaultValueGenerator">Function to generate the value if key is not found.</param>
    public T Get<T>(string key, Func<T> defaultValueGenerator)
    {
        if (defaultValueGenerator == null) throw new ArgumentNullException(nameof(defaultValueGenerator));

        if (_prefs.TryGetValue(key, out var val))
            if (val is T || (val is null && !typeof(T).IsValueType))
                return (T)val!;

        // The generator runs only on a miss or a type mismatch, and its result is stored.
        var defaultValue = defaultValueGenerator();

        Set(key, defaultValue);
        return defaultValue;
    }

    /// <summary>
    /// Attempt to get the value associated with the specified key into value, if key exists.
    /// </summary>
    /// <param name="key">The key of the value to get.</param>
    /// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the default value for the type of the <paramref name="value"/> parameter. This parameter is passed uninitialized.</param>
    public bool TryGet(string key, out object? value)
    {
        return _prefs.TryGetValue(key, out value);
    }

    /// <summary>
    /// Attempt to get the value of type <typeparamref name="T"/> associated with the specified key into value, if key exists.
    /// </summary>
    /// <typeparam name="T">The type of the value to get.</typeparam>
    /// <param name="key">The key of the value to get.</param>
    /// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the default value for the type of the <paramref name="value"/> parameter. This parameter is passed uninitialized.</param>
    public bool TryGet<T>(string key, out T? value)
    {
        if (_prefs.TryGetValue(key, out var val))
        {
            // Unlike Get<T>, a type mismatch gives false and default here and leaves the stored
            // value untouched.
            if (val is T || (val is null && !typeof(T).IsValueType))
            {
                value = (T?)val;
                return true;
            }
        }
        value = default;
        return false;
    }

    bool IDictionary<string, object?>.TryGetValue(string key, out object? value)
    {
        return _prefs.TryGetValue(key, out value);
    }

    void ICollection<KeyValuePair<string, object?>>.CopyTo(KeyValuePair<string, object?>[] array, int arrayIndex)
    {
        ((ICollection<KeyValuePair<string, object?>>)_prefs).CopyTo(array, arrayIndex);
    }



    void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode dest, ProgressTracker? progressTracker, MemberInfo? member)
    {
        s.Write(dest, _prefs, WriteFlags.None, null, member);
    }

    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // The node must be the list that WriteTo produces from the dictionary.
        if (source is not OTListNode objList)
            throw new DeserializeException($"Cannot deserialize AppPreferences from non-list node {source}");

        foreach (var node in objList)
        {
            try
            {
                var keyValuePair = s.Read<KeyValuePair<string, object?>>(node, ReadFlags.None, null, member);
                // Add throws on a duplicate key, so the first entry wins. Entries that fail to
                // read or add are skipped by the empty catch, and entries already present are
                // kept.
                _prefs.Add(keyValuePair.Key, keyValuePair.Value);
            }
            catch { }
        }
    }
}
