/*
 * Reads and writes string values in three formats: binary through BinaryWriter and BinaryReader,
 * ObjectBits through the node's data writer and reader, and ObjectText as the value of a field
 * node.
 */
using System;
using System.IO;
using System.Reflection;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;

namespace Ixmeno.Serialization.DefaultSerializers;

[DefaultSerializer]
public class StringSerializer : IBinarySerializer,
                                IObjectBitsSerializer,
                                IObjectTextSerializer,
                                IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
{
    /// <inheritdoc />
    public bool CanWrite(Type type)
    {
        return type == typeof(string);
    }

    /// <inheritdoc />
    public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        // BinaryWriter.Write(string) emits a length prefix followed by the encoded characters,
        // which is the layout ReadString expects in the binary Read.
        writer.Write((string) obj);
    }

    /// <inheritdoc />
    public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        using (var writer = node.GetDataWriter())
        {
            writer.Write((string) obj);
        }
    }

    /// <inheritdoc />
    public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        OTFieldNode.Replace(node, (string) obj);
    }

    /// <inheritdoc />
    public bool CanRead(Type type)
    {
        return type == typeof(string);
    }

    /// <inheritdoc />
    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        return reader.ReadString();
    }

    /// <inheritdoc />
    public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
    {
        // Mirrors the ObjectBits Write: the node's data reader reads back the single string that
        // was written there.
        return node.GetDataReader().ReadString();
    }

    /// <inheritdoc />
    public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker,
        MemberInfo member)
    {
        // Only field nodes carry a string. Group or list nodes fail with a DeserializeException
        // naming the node's path and file instead of returning null.
        if (node is OTFieldNode fieldNode) return fieldNode.Value;
        throw new DeserializeException($"Cannot read string from non-Field node at path \"{node.PathWithFile}\".");
    }
}
