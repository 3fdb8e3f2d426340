/*
 * Reads and writes double values in binary, ObjectBits and ObjectText formats. Text uses the
 * invariant round-trip format, and a text read falls back to the expression evaluator when a plain
 * parse fails.
 */
using Ixmeno.Numerics;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
	[DefaultSerializer]
	public class DoubleSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(double);
		}

		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// The double is written as its 8-byte IEEE 754 form, so the binary round trip is
			// exact.
			writer.Write((double)obj);
		}

		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			using (BinaryWriter writer = node.GetDataWriter())
			{
				writer.Write((double)obj);
			}
		}

		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// The "R" format yields text that parses back to the identical double; for example,
			// 0.1 becomes "0.1", and NaN and the infinities are written by their invariant names.
			OTFieldNode.Replace(node, ((double)obj).ToString("R", CultureInfo.InvariantCulture));
		}

		public bool CanRead(Type type)
		{
			return type == typeof(double);
		}

		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return reader.ReadDouble();
		}

		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return node.GetDataReader().ReadDouble();
		}

		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			if (node is OTFieldNode fieldNode)
			{
				// NumberStyles.Float accepts an exponent, so "1.5e3" gives 1500, but thousands
				// separators are rejected and such text goes to the evaluator.
				if (double.TryParse(fieldNode.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
				{
					return result;
				}
				// Text that is not a plain number is evaluated as an expression of type double.
				return ExpressionEvaluator.Evaluate<double>(fieldNode);
			}
			// Only field nodes hold a scalar, so any other node kind is rejected, and the error
			// reports the node's path.
			throw new DeserializeException($"Cannot read double from non-Field node at path \"{node.PathWithFile}\".");
		}
	}
}
