/*
 * Handles enum values with two serializers that split enum types by whether they carry [Flags], so
 * every enum type matches exactly one of them. In the generic format both serializers store the
 * underlying integer value. In the text format a plain enum is stored as its member name, while a
 * flags enum is stored as a single name or as a list of the names of the members whose bits are
 * set.
 */
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Serialization.Generic;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixmeno.Serialization.DefaultSerializers
{
	/// <summary>
	/// Handles enum types without the Flags attribute.
	/// </summary>
	[DefaultSerializer]
	public class EnumSerializer :
		IGenericSerializer, IObjectTextSerializer,
		IGenericDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			// IsSubclassOf(Enum) is true for concrete enum types but false for System.Enum itself.
			return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// The enum is converted to its underlying integer type, so an enum backed by byte with
			// value 3 becomes (byte)3 and is written as that integer type.
			object value = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
			writer.Write(value, WriteFlags.None, null, member);
		}

		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			Enum e = (Enum)obj;
			// Enum.ToString gives the member name, and for a value with no defined member it gives
			// the number as text, which Enum.Parse also accepts.
			OTFieldNode.Replace(node, e.ToString());
		}

		public bool CanRead(Type type)
		{
			return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// The underlying integer is read back and turned into the enum, and nothing checks
			// that the value is a defined member.
			return Enum.ToObject(type, reader.Read(Enum.GetUnderlyingType(type), ReadFlags.None, null, member));
		}

		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// Enum.Parse is case-sensitive here and throws if the text matches no member name and
			// is not a number.
			return Enum.Parse(type, (string)s.Read(node, typeof(string), ReadFlags.None, null, member));
		}
	}

	/// <summary>
	/// Handles enum types marked with the Flags attribute.
	/// </summary>
	[DefaultSerializer]
	public class FlagsEnumSerializer :
		IGenericSerializer, IObjectTextSerializer,
		IGenericDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			object value = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
			writer.Write(value, WriteFlags.None, null, member);
		}

		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// Working in long lets one bit test cover every underlying integer type.
			long longValue = Convert.ToInt64(obj);

			List<string> names = new List<string>();
			foreach (object c in Enum.GetValues(type))
			{
				long individualTest = Convert.ToInt64(c);
				// Zero-valued members are skipped because they would match every value, and
				// composite members are kept; for example, with Read=1, Write=2 and ReadWrite=3,
				// the value 3 yields Read, Write and ReadWrite.
				if (individualTest != 0 && (longValue & individualTest) == individualTest)
				{
					names.Add(Enum.GetName(type, c));
				}
			}
			// Zero matches, or more than one, are written as a list, so the value 0 becomes an
			// empty list; bits that match no member leave no trace.
			if (names.Count != 1)
			{
				s.Write(node, names, WriteFlags.None, null, member);
			}
			else
			{
				s.Write(node, names[0], WriteFlags.None, null, member);
			}
		}

		public bool CanRead(Type type)
		{
			return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			return Enum.ToObject(type, reader.Read(Enum.GetUnderlyingType(type), ReadFlags.None, null, member));
		}

		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker, MemberInfo member)
		{
			// A field node holds one string, and Enum.Parse also accepts comma-separated names in
			// it, such as "Read, Write".
			if (node is OTFieldNode)
			{
				string value = s.Read<string>(node, ReadFlags.None, null, member);
				return Enum.Parse(type, value);
			}
			else
			{
				// A list node gives the names, and their values are ORed together, so an empty
				// list produces 0.
				string[] values = s.Read<string[]>(node, ReadFlags.None, null, member);
				long total = 0;

				foreach (object c in values)
				{
					object result = Enum.Parse(type, (string)c);
					long resultLong = Convert.ToInt64(result);
					total |= resultLong;
				}

				return Enum.ToObject(type, total);
			}
		}
	}
}
