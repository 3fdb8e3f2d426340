/*
 * Converts byte arrays to and from a binary stream and ObjectBits nodes, and can also fill an
 * already allocated array in place from a node. The binary form is a 4-byte length followed by the
 * raw bytes, and Read consumes them in that same order. The ObjectBits form keeps a copy of the
 * bytes as the node's data.
 */
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.Generic;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System;
using System.IO;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
	[DefaultSerializer(Order = -1)]
	public class ByteArraySerializer :
		IBinarySerializer,
		IObjectBitsSerializer,
		IBinaryDeserializer,
		IObjectBitsDeserializer,
		IObjectBitsContentDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(byte[]);
		}

		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			byte[] value = (byte[])obj;
			// The length goes first as a 4-byte int so Read knows how many bytes follow; for
			// example, {1,2,3} is written as the int 3 and then the bytes 1, 2, 3.
			writer.Write(value.Length);
			writer.Write(value);
		}

		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			byte[] value = (byte[])obj;
			// Clone gives the node its own array, so later edits to the caller's array do not
			// change the stored data.
			node.Data = (byte[])value.Clone();
		}

		public bool CanRead(Type type)
		{
			return type == typeof(byte[]);
		}

		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			int length = reader.ReadInt32();
			// BinaryReader.ReadBytes returns a shorter array if the stream ends before the given
			// length is reached.
			return reader.ReadBytes(length);
		}

		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// The result is a copy, so the caller and the node do not share one buffer.
			return (byte[])node.Data.Clone();
		}

		public bool CanReadContent(Type type)
		{
			return type == typeof(byte[]);
		}

		public void ReadContent(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			byte[] value = (byte[])obj;

			// The target array cannot be resized in place, so the node's data must have exactly
			// the target array's length.
			if (value.Length != node.Data.Length) throw new DeserializeException($"Expected to OBNode to have {value.Length} bytes but it actually has {node.Data.Length} bytes.");

			Array.Copy(node.Data, value, value.Length);
		}
	}
}
