/*
 * Converts DateTime in four formats. The generic form writes Kind and Ticks as named children, and
 * the text form writes one round-trip string. The binary and ObjectBits forms write a 4-byte Kind
 * followed by 8-byte Ticks, 12 bytes in all. Each Read reverses its matching Write, and the binary
 * layouts must be read back in the same order they were written.
 */
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.Generic;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
	[DefaultSerializer]
	public class DateTimeSerializer : 
		IGenericSerializer, IObjectTextSerializer,
		IBinarySerializer, IObjectBitsSerializer,
		IGenericDeserializer, IObjectTextDeserializer,
		IBinaryDeserializer, IObjectBitsDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(DateTime);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			DateTime dateTime = (DateTime)obj;
			// Kind and Ticks are stored under named paths, and the generic Read looks them up by
			// these same names, so renaming one breaks reading.
			writer.WriteToPath("Kind", dateTime.Kind, WriteFlags.None, null, member);
			writer.WriteToPath("Ticks", dateTime.Ticks, WriteFlags.None, null, member);
		}
		public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			DateTime dateTime = (DateTime)obj;
			// The "o" format records ticks down to 100 ns and marks the Kind with a Z, an offset,
			// or nothing, and this marking is what lets Read restore the Kind.
			string str = dateTime.ToString("o", CultureInfo.InvariantCulture);
			// The string is passed back through the serializer rather than written straight into a
			// field node.
			s.Write(dest, str, WriteFlags.None, null, member);
		}
		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			DateTime dateTime = (DateTime)obj;
			// Kind is written as an int before the long Ticks, and Read must use ReadInt32 and
			// then ReadInt64 in this order.
			writer.Write((int)dateTime.Kind);
			writer.Write(dateTime.Ticks);
		}

		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// The node data uses the same 12-byte layout as the binary stream.
			using (BinaryWriter writer = node.GetDataWriter())
			{
				DateTime dateTime = (DateTime)obj;
				writer.Write((int)dateTime.Kind);
				writer.Write(dateTime.Ticks);
			}
		}

		public bool CanRead(Type type)
		{
			return type == typeof(DateTime);
		}
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			DateTimeKind dateTimeKind = reader.ReadFromPath<DateTimeKind>("Kind", ReadFlags.None, null, member);
			long ticks = reader.ReadFromPath<long>("Ticks", ReadFlags.None, null, member);
			// The DateTime constructor throws if the ticks fall outside the DateTime range or the
			// kind is not a defined value.
			return new DateTime(ticks, dateTimeKind);
		}
		public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			string dateTimeString = s.Read<string>(source, ReadFlags.None, null, member);
			// RoundtripKind maps a trailing Z to Utc, an offset to Local (converted to local
			// time), and no marker to Unspecified.
			return DateTime.Parse(dateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			DateTimeKind dateTimeKind = (DateTimeKind)reader.ReadInt32();
			long ticks = reader.ReadInt64();
			return new DateTime(ticks, dateTimeKind);
		}

		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// This reads back the same Int32-then-Int64 layout that the ObjectBits Write produced.
			BinaryReader reader = node.GetDataReader();
			DateTimeKind dateTimeKind = (DateTimeKind)reader.ReadInt32();
			long ticks = reader.ReadInt64();
			return new DateTime(ticks, dateTimeKind);
		}
	}
}
