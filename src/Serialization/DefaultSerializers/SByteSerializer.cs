/*
 * Converts sbyte values for three formats. Binary writes a single byte through BinaryWriter, and
 * ObjectBits writes that byte into the node's data stream. Object text stores the
 * invariant-culture decimal string in a field node. When reading text, the code first tries a
 * plain integer parse and then falls back to evaluating the field as an expression. Any node that
 * is not a field node is rejected with a DeserializeException.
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
    public class SByteSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(sbyte);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            writer.Write((sbyte)obj);
        }
        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            using var writer = node.GetDataWriter();
            // The using declaration disposes the data writer when the method returns.
            writer.Write((sbyte)obj);
        }
        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // Invariant culture keeps the text independent of the machine's locale. For example,
            // -5 is always written as "-5".
            OTFieldNode.Replace(node, ((sbyte)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(sbyte);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            return reader.ReadSByte();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            return node.GetDataReader().ReadSByte();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            if (node is OTFieldNode field)
            {
                // The valid range is -128 to 127. Out-of-range text such as "200" makes TryParse
                // return false instead of throwing, so it goes to the evaluator along with
                // non-literal text.
                if (sbyte.TryParse(field.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out sbyte val))
                {
                    return val;
                }
                else
                {
                    return ExpressionEvaluator.Evaluate<sbyte>(field);
                }
            }
            else
            {
                // The message names the node's path and file so the failure can be traced.
                throw new DeserializeException("Cannot read sbyte from non-Field node at path \"" + node.PathWithFile + "\".");
            }
        }
    }
}
