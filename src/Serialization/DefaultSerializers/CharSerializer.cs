/*
 * Reads and writes a char in binary, ObjectBits and ObjectText formats. In the text format the
 * char is stored as its numeric UTF-16 code, not as the character itself, so 'A' becomes "65".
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
	public class CharSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(char);
		}

		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// BinaryWriter encodes a char with the writer's encoding, so its byte count can vary,
			// and ReadChar must use a matching encoding.
			writer.Write((char)obj);
		}

		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			using (BinaryWriter writer = node.GetDataWriter())
			{
				writer.Write((char)obj);
			}
		}

		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// Casting to ushort stores the code as digits, so control and whitespace characters
			// survive the text format unchanged.
			OTFieldNode.Replace(node, ((ushort)(char)obj).ToString(CultureInfo.InvariantCulture));
		}

		public bool CanRead(Type type)
		{
			return type == typeof(char);
		}

		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return reader.ReadChar();
		}

		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return node.GetDataReader().ReadChar();
		}

		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			if (node is OTFieldNode fieldNode)
			{
				// ushort.Parse throws on non-numeric text or on values above 65535, and this
				// method has no expression fallback.
				return (char)ushort.Parse(fieldNode.Value, CultureInfo.InvariantCulture);
			}
			// A char can only come from a field node, and the error reports the path of the node
			// that failed.
			throw new DeserializeException($"Cannot read char from non-Field node at path \"{node.PathWithFile}\".");
		}
	}
}
