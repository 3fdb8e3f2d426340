/*
 * Handles ValueTuple of any arity in binary, ObjectText and ObjectBits by treating a tuple as an
 * ordered list of items. Tuples with more than seven items nest the remainder in the eighth type
 * argument, Rest. The private helpers flatten that chain: CountItems gives the total, and GetItem,
 * GetItemType and SetItem map a flat index to the right nested field. Binary output is the items
 * back to back, text uses a list node with one entry per item, and ObjectBits appends one child
 * node per item. The text and ObjectBits readers require the stored item count to match exactly.
 */
using System;
using System.IO;
using System.Reflection;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Serialization.DefaultSerializers;

[DefaultSerializer]
public class TupleSerializer : IBinarySerializer,
                               IObjectTextSerializer,
                               IObjectBitsSerializer,
                               IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
{
    /// <inheritdoc />
    public bool CanWrite(Type type)
    {
        // Only closed ValueTuple types qualify, not the reference Tuple classes. Because && binds
        // tighter than ||, the recursive check applies only to the eight-argument form, whose Rest
        // argument must itself be a supported tuple.
        if (!type.IsGenericType || type.ContainsGenericParameters || type.IsGenericTypeDefinition)
            return false;
        var generic = type.GetGenericTypeDefinition();
        return generic == typeof(ValueTuple<>) ||
               generic == typeof(ValueTuple<,>) ||
               generic == typeof(ValueTuple<,,>) ||
               generic == typeof(ValueTuple<,,,>) ||
               generic == typeof(ValueTuple<,,,,>) ||
               generic == typeof(ValueTuple<,,,,,>) ||
               generic == typeof(ValueTuple<,,,,,,>) ||
               generic == typeof(ValueTuple<,,,,,,,>) && CanWrite(type.GetGenericArguments()[7]);
    }

    /// <inheritdoc />
    public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        // No count or type tag is written, so reading this data back depends on the same tuple
        // type being requested.
        int count = CountItems(type);

        using var progressTask = progressTracker?.BeginSubOperation(count);
        for (int i = 0; i < count; i++)
        {
            var (item, itemType) = GetItem(obj, type, i);
            s.Write(writer, item, itemType, member: member, progressTracker: progressTracker);
            progressTracker?.IncreaseProgress();
        }
    }

    /// <inheritdoc />
    public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        int count = CountItems(type);
        // The node becomes a list sized to the item count, and item i is written into entry i.
        var target = OTListNode.Replace(node, count);

        using var progressTask = progressTracker?.BeginSubOperation(count);
        for (int i = 0; i < count; i++)
        {
            var (item, itemType) = GetItem(obj, type, i);
            s.Write(target[i], item, itemType, member: member, progressTracker: progressTracker);
            progressTracker?.IncreaseProgress();
        }
    }

    /// <inheritdoc />
    public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        int count = CountItems(type);

        using var progressTask = progressTracker?.BeginSubOperation(count);
        for (int i = 0; i < count; i++)
        {
            var (item, itemType) = GetItem(obj, type, i);
            // Each item gets a fresh child appended to node, so child order equals item order,
            // which the ObjectBits Read relies on through node[i].
            var child = new OBNode();
            node.AddChild(child);
            s.Write(child, item, itemType, member: member, progressTracker: progressTracker);
            progressTracker?.IncreaseProgress();
        }
    }

    /// <inheritdoc />
    public bool CanRead(Type type)
    {
        return CanWrite(type);
    }

    /// <inheritdoc />
    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
    {
        int count = CountItems(type);
        // Activator returns a boxed default tuple. SetItem changes fields on that box, so the
        // returned object carries every item read.
        var obj = Activator.CreateInstance(type);

        using var progressTask = progressTracker?.BeginSubOperation(count);
        for (int i = 0; i < count; i++)
        {
            var itemType = GetItemType(type, i);
            var value = s.Read(reader, itemType, member: member, progressTracker: progressTracker);
            SetItem(obj, type, i, value);
            progressTracker?.IncreaseProgress();
        }

        return obj;
    }

    /// <inheritdoc />
    public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        if (!(node is OTListNode list))
            throw new DeserializeException($"Cannot read array from non-List node at path \"{node.PathWithFile}\".");
        int count = CountItems(type);
        // A list of another length is rejected before any item is read, e.g. three entries for an
        // (int, int) tuple fail with expected 2, found 3.
        if (list.Count != count)
            throw new DeserializeException(
                $"Expected {count} items for tuple '{type}' but actually found {list.Count}.");
        var obj = Activator.CreateInstance(type);

        using var progressTask = progressTracker?.BeginSubOperation(count);
        for (int i = 0; i < count; i++)
        {
            var itemType = GetItemType(type, i);
            var value = s.Read(list[i], itemType, member: member, progressTracker: progressTracker);
            SetItem(obj, type, i, value);
            progressTracker?.IncreaseProgress();
        }

        return obj;
    }

    /// <inheritdoc />
    public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
    {
        // ChildList and Unset both pass this check; the count comparison below then decides
        // whether the children fit the tuple.
        switch (node.NodeType)
        {
            case OBNodeType.ChildList:
            case OBNodeType.Unset:
                break;
            default:
                throw new DeserializeException("Cannot read array from non-List/Unset node.");
        }

        int count = CountItems(type);
        if (node.ChildCount != count)
            throw new DeserializeException(
                $"Expected {count} items for tuple '{type}' but actually found {node.ChildCount}.");
        var obj = Activator.CreateInstance(type);

        using var progressTask = progressTracker?.BeginSubOperation(count);
        for (int i = 0; i < count; i++)
        {
            var itemType = GetItemType(type, i);
            var value = s.Read(node[i], itemType, member: member, progressTracker: progressTracker);
            SetItem(obj, type, i, value);
            progressTracker?.IncreaseProgress();
        }

        return obj;
    }

    /// <summary>
    /// Counts items across the Rest chain. A ten-item tuple is ValueTuple&lt;T1..T7,
    /// ValueTuple&lt;T8,T9,T10&gt;&gt;, which has eight arguments, so the result is 7 +
    /// CountItems(ValueTuple&lt;T8,T9,T10&gt;) = 7 + 3 = 10.
    /// </summary>
    private static int CountItems(Type type)
    {
        var args = type.GetGenericArguments();
        if (args.Length < 8)
            return args.Length;
        return 7 + CountItems(args[7]);
    }

    /// <summary>
    /// Indices 7 and above live inside Rest. For i = 8 the lookup moves to the Rest value with
    /// index 1 and returns its Item2 together with that field's declared type.
    /// </summary>
    private static (object value, Type type) GetItem(object obj, Type type, int i)
    {
        if (i >= 7)
        {
            var restField = type.GetField("Rest");
            return GetItem(restField.GetValue(obj), restField.FieldType, i - 7);
        }
        var itemField = type.GetField($"Item{i + 1}");
        return (itemField.GetValue(obj), itemField.FieldType);
    }

    private static Type GetItemType(Type type, int i)
    {
        if (i >= 7)
        {
            var restField = type.GetField("Rest");
            return GetItemType(restField.FieldType, i - 7);
        }
        var itemField = type.GetField($"Item{i + 1}");
        return itemField.FieldType;
    }

    /// <summary>
    /// ValueTuple is a struct, so the Rest value read here is a boxed copy. The item is set on that
    /// copy and the copy is stored back into Rest; without that write-back the change would be lost
    /// from obj.
    /// </summary>
    private static void SetItem(object obj, Type type, int i, object value)
    {
        if (i >= 7)
        {
            var restField = type.GetField("Rest");
            var rest = restField.GetValue(obj);
            SetItem(rest, restField.FieldType, i - 7, value);
            restField.SetValue(obj, rest);
        }
        else
        {
            var itemField = type.GetField($"Item{i + 1}");
            itemField.SetValue(obj, value);
        }
    }
}
