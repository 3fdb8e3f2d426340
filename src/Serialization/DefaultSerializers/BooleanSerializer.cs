/*
 * Serializes bool values in three formats. In binary and object-bits form, the value goes through
 * BinaryWriter.Write(bool) and BinaryReader.ReadBoolean, which use one byte, with any nonzero byte
 * read as true. In text form it is written as a field whose value is "true" or "false". Parsing
 * also accepts several other spellings.
 */
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.IO;
using System;
using System.IO;
using System.Reflection;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.DefaultSerializers
{
    /// <summary>
    /// Default serializer for the <see cref="bool"/> type.
    /// </summary>
    [DefaultSerializer]
    public class BooleanSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer,
        IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(bool);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type,
            ProgressTracker progressTracker, MemberInfo member)
        {
            writer.Write((bool)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            {
                // The writer is disposed right after the single byte is written, through the using
                // block.
                writer.Write((bool)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            // Output is always lowercase "true" or "false", which Parse accepts.
            OTFieldNode.Replace(node, (bool)obj ? "true" : "false");
        }

        public bool CanRead(Type type)
        {
            return type == typeof(bool);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            return reader.ReadBoolean();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            // Only the first byte of the node's data is consumed.
            return node.GetDataReader().ReadBoolean();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            // A field node is required; a list or any other node kind throws below.
            if (node is OTFieldNode fieldNode)
                return Parse(fieldNode.Value);

            throw new DeserializeException("Cannot read bool from non-Field node at path \"" + node.PathWithFile +
                                           "\".");
        }

        private static bool Parse(string str)
        {
            // "true", "yes" and "y" are matched case-insensitively, so "YES" is true. "1" must
            // match exactly. No trimming is done, so " true" with a leading space fails.
            if (str.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                str.Equals("yes", StringComparison.OrdinalIgnoreCase) || str.Equals("1", StringComparison.Ordinal) ||
                str.Equals("y", StringComparison.OrdinalIgnoreCase))
                return true;
            else if (str.Equals("false", StringComparison.OrdinalIgnoreCase) ||
                     str.Equals("no", StringComparison.OrdinalIgnoreCase) || str.Equals("0", StringComparison.Ordinal) ||
                     str.Equals("n", StringComparison.OrdinalIgnoreCase))
                return false;

            // Any unmatched text, including an empty string, ends up here.
            throw new DeserializeException("Unable to parse boolean from string \"" + str + "\".");
        }
    }
}
