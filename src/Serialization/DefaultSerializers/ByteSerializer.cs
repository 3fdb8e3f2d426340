/*
 * Reads and writes a single byte in three formats: one raw byte in a binary stream, one byte of
 * ObjectBits node data, and invariant decimal text in an ObjectText field node. A text read first
 * tries a plain integer parse and then falls back to the expression evaluator.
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
	public class ByteSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(byte);
		}

		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			writer.Write((byte)obj);
		}

		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// Exactly one byte goes into the node data, and Read below takes it back with a single
			// ReadByte.
			using (BinaryWriter writer = node.GetDataWriter())
			{
				writer.Write((byte)obj);
			}
		}

		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// The value is stored as invariant-culture digits, so 200 becomes "200" on any machine
			// locale.
			OTFieldNode.Replace(node, ((byte)obj).ToString(CultureInfo.InvariantCulture));
		}

		public bool CanRead(Type type)
		{
			return type == typeof(byte);
		}

		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return reader.ReadByte();
		}

		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return node.GetDataReader().ReadByte();
		}

		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			if (node is OTFieldNode fieldNode)
			{
				// NumberStyles.Integer allows surrounding whitespace and a leading sign, but the
				// value must fit 0–255, so "300" fails here and falls through.
				if (byte.TryParse(fieldNode.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
				{
					return result;
				}
				// Text that is not a plain in-range integer is evaluated as an expression of type
				// byte.
				return ExpressionEvaluator.Evaluate<byte>(fieldNode);
			}
			// Only field nodes carry a scalar value, so any other node kind is rejected, and the
			// message includes the node's path and file.
			throw new DeserializeException($"Cannot read byte from non-Field node at path \"{node.PathWithFile}\".");
		}
	}
}
