/*
 * Converts long values for three formats. Binary writes the eight bytes through BinaryWriter, and
 * ObjectBits writes the same bytes into the node's data stream. Object text stores the
 * invariant-culture decimal string in a field node. When reading text, the code first tries a
 * plain integer parse and falls back to evaluating the field as an expression, so a field that is
 * not a literal can still produce a long. Any node that is not a field node is rejected with a
 * DeserializeException.
 */
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Linq;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class Int64Serializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(long);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            writer.Write((long)obj);
        }
        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            using var writer = node.GetDataWriter();
            writer.Write((long)obj);
        }
        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // Invariant culture keeps the text the same on every machine. For example, -1234 is
            // written as "-1234", with no group separators or locale-specific minus sign.
            OTFieldNode.Replace(node, ((long)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(long);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            return reader.ReadInt64();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            return node.GetDataReader().ReadInt64();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            if (node is OTFieldNode field)
            {
                // NumberStyles.Integer allows only surrounding whitespace and a leading sign. So
                // "42" and " -7 " parse here, while "0x10" or "2*3" fail and are passed to the
                // evaluator.
                if (long.TryParse(field.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long val))
                {
                    return val;
                }
                else
                {
                    return ExpressionEvaluator.Evaluate<long>(field);
                }
            }
            else
            {
                // PathWithFile is included in the message so the error points at the offending
                // node and its file.
                throw new DeserializeException("Cannot read long from non-Field node at path \"" + node.PathWithFile + "\".");
            }
        }
    }
}
