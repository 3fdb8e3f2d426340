/*
 * Converts float values for three formats. Binary writes four bytes through BinaryWriter, and
 * ObjectBits writes the same bytes into the node's data stream. Object text stores a round-trip
 * invariant-culture string in a field node. When reading text, the code first tries a float parse
 * and then falls back to evaluating the field as an expression. Any node that is not a field node
 * is rejected with a DeserializeException.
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
    public class SingleSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(float);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            writer.Write((float)obj);
        }
        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            using var writer = node.GetDataWriter();
            writer.Write((float)obj);
        }
        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            // The "R" format produces a string that parses back to the same float, and invariant
            // culture always uses "." as the decimal separator. For example, 0.1f is written as
            // "0.1" rather than a longer expansion.
            OTFieldNode.Replace(node, ((float)obj).ToString("R",System.Globalization.CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(float);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            return reader.ReadSingle();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            return node.GetDataReader().ReadSingle();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker? progressTracker, MemberInfo? member)
        {
            if (node is OTFieldNode field)
            {
                // NumberStyles.Float accepts a sign, a decimal point and an exponent, so "1.5e3"
                // parses to 1500. It does not accept thousands separators, so "1,500" goes to the
                // evaluator.
                if (float.TryParse(field.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float val))
                {
                    return val;
                }
                else
                {
                    return ExpressionEvaluator.Evaluate<float>(field);
                }
            }
            else
            {
                // The message names the node's path and file so the failure can be traced.
                throw new DeserializeException("Cannot read float from non-Field node at path \"" + node.PathWithFile + "\".");
            }
        }
    }
}
