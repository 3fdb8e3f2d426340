/*
 * Reads and writes decimal values in binary, ObjectBits and ObjectText formats. The binary forms
 * use BinaryWriter's 16-byte decimal encoding. Text is written with the invariant culture, and a
 * text read falls back to the expression evaluator when a plain parse fails.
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
	public class DecimalSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(decimal);
		}

		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// BinaryWriter writes a decimal as 16 bytes, and ReadDecimal reads those same 16 bytes
			// back.
			writer.Write((decimal)obj);
		}

		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			using (BinaryWriter writer = node.GetDataWriter())
			{
				writer.Write((decimal)obj);
			}
		}

		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// Invariant ToString keeps the scale, so 1.50m is written as "1.50", and parsing
			// restores that scale of 2.
			OTFieldNode.Replace(node, ((decimal)obj).ToString(CultureInfo.InvariantCulture));
		}

		public bool CanRead(Type type)
		{
			return type == typeof(decimal);
		}

		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return reader.ReadDecimal();
		}

		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return node.GetDataReader().ReadDecimal();
		}

		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			if (node is OTFieldNode fieldNode)
			{
				// NumberStyles.Float accepts a sign, a decimal point and an exponent, so "1e3"
				// gives 1000, but a thousands separator such as "1,000" fails here.
				if (decimal.TryParse(fieldNode.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
				{
					return result;
				}
				// Text that does not parse as a plain number is evaluated as an expression of type
				// decimal.
				return ExpressionEvaluator.Evaluate<decimal>(fieldNode);
			}
			// Non-field nodes are rejected with their path, because only a field node holds a
			// scalar.
			throw new DeserializeException($"Cannot read decimal from non-Field node at path \"{node.PathWithFile}\".");
		}
	}
}
