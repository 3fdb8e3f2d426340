/*
 * Maps string-keyed dictionaries onto ObjectText group nodes, with each key becoming the name of a
 * child node that holds its value. A node that is not a group goes to the shared generic
 * dictionary serializer through a generic serial reader or writer. Write updates an existing group
 * in place. Read builds a new dictionary. ReadContent clears and refills the caller's existing
 * dictionary. Each value read happens inside its own SerialState operation that carries the
 * current key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Ixmeno.ObjectText;
using Ixmeno.Pooling;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Serialization.DefaultSerializers;

[DefaultSerializer(Order = -1)]
public class StringDictionarySerializer : IObjectTextSerializer, IObjectTextDeserializer, IObjectTextContentDeserializer
{
    /// <summary>
    /// Fallback for every method below when the node is not an OTGroupNode; it is fetched once from
    /// SerializerCache for the whole class.
    /// </summary>
    private static readonly GenericDictionarySerializer s_genericSerializer =
        SerializerCache.Get<GenericDictionarySerializer>();

    /// <inheritdoc />
    public bool CanWrite(Type type)
    {
        // Only closed, constructed types pass, and only with a string key, e.g. Dictionary<string,
        // int> is accepted while Dictionary<int, string> and the open Dictionary<,> return false.
        if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
            (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
             type.GetGenericTypeDefinition() == typeof(TempDictionary<,>) ||
             type.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
        {
            var keyType = type.GetGenericArguments()[0];
            return keyType == typeof(string);
        }

        return false;
    }

    /// <inheritdoc />
    public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        if (!(node is OTGroupNode target))
        {
            var writer = s.CreateGenericSerialWriter(node);
            s_genericSerializer.Write(writer, obj, type, progressTracker, member);
            return;
        }

        var keyValueTypes = type.GetGenericArguments();
        var keyType = keyValueTypes[0];

        // remove unmatched keys from target
        var unmatchedNodes = new List<IOTNode>();
        // Children whose names are not keys of obj are collected first and removed in a second
        // loop, so LocalChildren is not altered while it is being enumerated. Children whose names
        // are keys stay and are overwritten below.
        var containsKeyMethod = type.GetMethod("ContainsKey", new[] {keyType});
        foreach (var child in target.LocalChildren)
            if (!(bool) containsKeyMethod.Invoke(obj, new object[] {child.Name}))
                unmatchedNodes.Add(child);
        foreach (var unmatchedNode in unmatchedNodes)
            target.LocalChildren.Remove(unmatchedNode);

        // serialize keys and values
        var pairType = typeof(KeyValuePair<,>).MakeGenericType(keyValueTypes);
        var keyProperty = pairType.GetProperty("Key");
        var valueProperty = pairType.GetProperty("Value");

        var collection = (IEnumerable) obj;
        // Reflection on an interface type does not search its inherited interfaces, so for
        // IDictionary<,> the Count lookup on the type returns null and Count is read from
        // ICollection<KeyValuePair<K,V>> instead.
        var itemsCount = (int) (type.GetProperty("Count") ??
                                typeof(ICollection<>).MakeGenericType(pairType).GetProperty("Count")).GetValue(obj)!;
        using var progressTask = progressTracker?.BeginSubOperation(itemsCount);
        foreach (var pair in collection)
        {
            // Each boxed KeyValuePair is read through reflection, and its value is written under
            // the child path named by its key, using the declared value type rather than the
            // runtime type.
            var key = (string) keyProperty.GetValue(pair);
            var value = valueProperty.GetValue(pair);
            s.WriteToPath(target, key, value, valueProperty.PropertyType, member: member);
            progressTracker?.IncreaseProgress();
        }
    }

    /// <inheritdoc />
    public bool CanRead(Type type)
    {
        // Unlike CanWrite and CanReadContent, TempDictionary is not listed here, so creating a new
        // instance is offered only for Dictionary and IDictionary.
        if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
            (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
             type.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
        {
            var keyType = type.GetGenericArguments()[0];
            return keyType == typeof(string);
        }

        return false;
    }

    /// <inheritdoc />
    public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        if (!(node is OTGroupNode source))
        {
            var reader = s.CreateGenericSerialReader(node);
            return s_genericSerializer.Read(reader, type, progressTracker, member);
        }

        var keyValueTypes = type.GetGenericArguments();
        var keyType = keyValueTypes[0];
        var valueType = keyValueTypes[1];

        // An interface cannot be constructed, so a request for IDictionary<string, V> is met with
        // a Dictionary<string, V>, and its parameterless constructor and Add(string, V) are looked
        // up on that type.
        if (type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
            type = typeof(Dictionary<,>).MakeGenericType(keyValueTypes);

        var constructor =
            type.GetConstructor(Type.EmptyTypes);
        var result = constructor.Invoke(Array.Empty<object>());
        var addMethod = type.GetMethod("Add", new[] {keyType, valueType});

        using var progressTask = progressTracker?.BeginSubOperation(source.Count);
        foreach (var child in source)
        {
            var key = child.Name;
            using (var state = SerialState.BeginOperation())
            {
                state.SetCustomObject("Key", key); // provide key for DictionarySerializer
                // node and source are the same object here. Each value is read and added inside
                // the using block, so the state opened for this key is disposed before the next
                // child is handled.
                var value = s.ReadFromPath(node, key, valueType, member: member);
                addMethod.Invoke(result, new[] {key, value});
            }

            progressTracker?.IncreaseProgress();
        }

        return result;
    }

    /// <inheritdoc />
    public bool CanReadContent(Type type)
    {
        if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
            (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
             type.GetGenericTypeDefinition() == typeof(TempDictionary<,>) ||
             type.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
        {
            var keyType = type.GetGenericArguments()[0];
            return keyType == typeof(string);
        }

        return false;
    }

    /// <inheritdoc />
    public void ReadContent(ObjectTextSerializer s, IOTNode node, object obj, Type type,
        ProgressTracker progressTracker, MemberInfo member)
    {
        if (!(node is OTGroupNode source))
        {
            var reader = s.CreateGenericSerialReader(node);
            s_genericSerializer.ReadContent(reader, obj, type, progressTracker, member);
            return;
        }

        var keyValueTypes = type.GetGenericArguments();
        var keyType = keyValueTypes[0];
        var valueType = keyValueTypes[1];

        var addMethod = type.GetMethod("Add", new[] {keyType, valueType});

        // Clear runs before refilling, so keys absent from the source do not survive. For an
        // interface type, Clear is resolved on ICollection<KeyValuePair<K,V>> because
        // IDictionary<,> does not declare it itself.
        using var progressTask = progressTracker?.BeginSubOperation(source.Count);
        (type.IsInterface
                ? typeof(ICollection<>).MakeGenericType(typeof(KeyValuePair<,>).MakeGenericType(keyValueTypes))
                : type)
            .InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, obj,
                null);
        foreach (var child in source)
        {
            var key = child.Name;
            using (var state = SerialState.BeginOperation())
            {
                state.SetCustomObject("Key", key); // provide key for DictionarySerializer
                var value = s.ReadFromPath(node, key, valueType, member: member);
                addMethod.Invoke(obj, new[] {key, value});
            }

            progressTracker?.IncreaseProgress();
        }
    }
}
