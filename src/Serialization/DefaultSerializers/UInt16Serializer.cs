/*
 * Converts ushort values for binary, ObjectBits and ObjectText. The binary and ObjectBits paths
 * pass the value to a writer's ushort overload and read it back with ReadUInt16. The text path
 * writes invariant decimal digits into a field node. Reading text tries a plain integer parse
 * first and otherwise hands the field to ExpressionEvaluator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Serialization.DefaultSerializers;

/// <summary>
///     The default serializer for <see cref="ushort" />.
/// </summary>
[DefaultSerializer]
public class UInt16Serializer : IBinarySerializer,
                                IObjectBitsSerializer,
                                IObjectTextSerializer,
                                IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
{
    /// <inheritdoc />
    public bool CanWrite(Type type)
    {
        return type == typeof(ushort);
    }

    /// <inheritdoc />
    public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        // BinaryWriter stores a ushort as two little-endian bytes, matching ReadUInt16 in the
        // binary Read.
        writer.Write((ushort) obj);
    }

    /// <inheritdoc />
    public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        using var writer = node.GetDataWriter();
        writer.Write((ushort) obj);
    }

    /// <inheritdoc />
    public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        // The invariant culture keeps the text free of culture-specific formatting, e.g. 1234
        // becomes "1234", which the text Read parses back with the same culture.
        OTFieldNode.Replace(node, ((ushort) obj).ToString(CultureInfo.InvariantCulture));
    }

    /// <inheritdoc />
    public bool CanRead(Type type)
    {
        return type == typeof(ushort);
    }

    /// <inheritdoc />
    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        return reader.ReadUInt16();
    }

    /// <inheritdoc />
    public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
    {
        return node.GetDataReader().ReadUInt16();
    }

    /// <inheritdoc />
    public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        if (node is OTFieldNode field)
        {
            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 42 "
            // parses to 42. Text that is not a plain number, or is out of range such as "70000",
            // fails TryParse and is passed to ExpressionEvaluator.Evaluate<ushort>.
            if (ushort.TryParse(field.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                return result;
            return ExpressionEvaluator.Evaluate<ushort>(field);
        }
        // Group or list nodes cannot hold a number and fail with a DeserializeException naming the
        // node's path and file.
        throw new DeserializeException($"Cannot read ushort from non-Field node at path \"{node.PathWithFile}\".");
    }
}
