using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixmeno.Serialization;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.ObjectBits;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A structure which can represent different configurations of depth testing/writing.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	[ReflectivePortableHashing(Explicit = true)]
	public struct DepthBufferMode :
		IEquatable<DepthBufferMode>,
		IBinarySerializable,
		IBaseSerializable<BinarySerializer, BinaryWriter>,
		IObjectTextSerializable,
		IBaseSerializable<ObjectTextSerializer, IOTNode>,
		IObjectBitsSerializable,
		IBaseSerializable<ObjectBitsSerializer, OBNode>,
		IBinaryContentDeserializable,
		IBaseContentDeserializable<BinarySerializer, BinaryReader>,
		IObjectTextContentDeserializable,
		IBaseContentDeserializable<ObjectTextSerializer, IOTNode>,
		IObjectBitsContentDeserializable,
		IBaseContentDeserializable<ObjectBitsSerializer, OBNode>
	{
		/// <summary>
		/// A <see cref="DepthBufferMode"/> with both depth testing and depth writing
		/// enabled.
		/// </summary>
		public static readonly DepthBufferMode Enabled = new DepthBufferMode(true, true);

		/// <summary>
		/// A <see cref="DepthBufferMode"/> with both depth testing and depth writing
		/// disabled.
		/// </summary>
		public static readonly DepthBufferMode Disabled = new DepthBufferMode(false, false);

		/// <summary>
		/// A <see cref="DepthBufferMode"/> with depth testing enabled but depth writing
		/// disabled. This only compares incoming pixel depths to existing ones and
		/// discards pixels which fail depth testing. Writing designates that pixels which
		/// do not fail depth testing overwrite the relevant depth value in the depth
		/// buffer.
		/// </summary>
		public static readonly DepthBufferMode TestOnly = new DepthBufferMode(true, false);

		/// <summary>
		/// A <see cref="DepthBufferMode"/> with depth writing enabled but depth testing
		/// disabled. This basically guarantees that all pixels are rendered, as all
		/// depth values in the depth buffer are overwritten by rendered pixels.
		/// </summary>
		public static readonly DepthBufferMode WriteOnly = new DepthBufferMode(false, true);

		/// <summary>
		/// Maps the name of each public static DepthBufferMode field to its value. The static
		/// constructor fills it, and the object-text reading and writing use it.
		/// </summary>
		private static readonly Dictionary<string, DepthBufferMode> s_builtinModes;

		/// <summary>
		/// Bit layout of _flags: bit 0 is testing and bit 1 is writing. This byte is what the
		/// binary and object-bits formats store, so changing these values changes saved data. For
		/// example, TestOnly is 1, WriteOnly is 2 and Enabled is 3.
		/// </summary>
		const byte FLAG_TESTING_ENABLED = 1 << 0;
		const byte FLAG_WRITING_ENABLED = 1 << 1;

		byte _flags;

		/// <summary>
		/// Whether depth testing is enabled. If true, incoming pixels are discarded if
		/// their depth is not less than that of pixels at the same screen space location
		/// that were previous rendered.
		/// </summary>
		[Serialize(Optional=true, DefaultValue=false, InheritMember=true)]
		[PortableHash]
		public bool TestingEnabled
		{
			readonly get => (_flags & FLAG_TESTING_ENABLED) != 0;
			set
			{
				if (value)
					_flags |= FLAG_TESTING_ENABLED;
				else
					_flags &= unchecked((byte)~FLAG_TESTING_ENABLED);
			}
		}

		/// <summary>
		/// Whether depth writing is enabled. If true, pixels that are not discarded
		/// as a part of depth testing are written to the depth buffer, so that they are
		/// included in future depth testing.
		/// </summary>
		[Serialize(Optional=true, DefaultValue=false, InheritMember=true)]
		[PortableHash]
		public bool WritingEnabled
		{
			readonly get => (_flags & FLAG_WRITING_ENABLED) != 0;
			set
			{
				if (value)
					_flags |= FLAG_WRITING_ENABLED;
				else
					_flags &= unchecked((byte)~FLAG_WRITING_ENABLED);
			}
		}

		/// <summary>
		/// Static field initializers run before this body, so the four public fields already hold
		/// their values when they are reflected here. Any new public static DepthBufferMode field
		/// is picked up automatically, and its name becomes a valid text value.
		/// </summary>
		static DepthBufferMode()
		{
			// The lookup ignores case, so "enabled" and "TESTONLY" both read back.
			s_builtinModes = new Dictionary<string, DepthBufferMode>(StringComparer.OrdinalIgnoreCase);

			Type dbm = typeof(DepthBufferMode);

			foreach (FieldInfo fi in dbm.GetFields(BindingFlags.Static | BindingFlags.Public))
			{
				// Add throws on a duplicate key, so two field names that differ only in case would
				// make the type initializer fail.
				if (fi.FieldType == dbm)
					s_builtinModes.Add(fi.Name, (DepthBufferMode)fi.GetValue(null)!);
			}
		}

		/// <summary>
		/// Creates a new <see cref="DepthBufferMode"/> with the specified parameters.
		/// </summary>
		/// <param name="testingEnabled">Whether depth testing is enabled.</param>
		/// <param name="writingEnabled">Whether depth writing is enabled.</param>
		public DepthBufferMode(bool testingEnabled, bool writingEnabled)
		{
			_flags = 0;

			if (testingEnabled)
				_flags |= FLAG_TESTING_ENABLED;

			if (writingEnabled)
				_flags |= FLAG_WRITING_ENABLED;
		}

		/// <inheritdoc/>
		public readonly bool Equals(DepthBufferMode other)
			=> _flags == other._flags;
		/// <inheritdoc/>
		public readonly override bool Equals(object? obj)
			=> obj is DepthBufferMode dbm ? Equals(dbm) : false;
		/// <inheritdoc/>
		public readonly override int GetHashCode() => _flags.GetHashCode();
		/// <inheritdoc/>
		public readonly override string ToString()
			=> $"TestingEnabled: {TestingEnabled}, WritingEnabled: {WritingEnabled}";

		/// <summary>
		/// The binary form is the single flags byte, with no header or version.
		/// </summary>
		readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(
			BinarySerializer s,
			BinaryWriter writer,
			ProgressTracker? progressTracker,
			MemberInfo? member)
			=> writer.Write(_flags);
		readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(
			ObjectBitsSerializer s,
			OBNode node,
			ProgressTracker? progressTracker,
			MemberInfo? member)
		{
			using (BinaryWriter writer = node.GetDataWriter())
				writer.Write(_flags);
		}
		readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(
			ObjectTextSerializer s,
			IOTNode node,
			ProgressTracker? progressTracker,
			MemberInfo? member)
		{
			// Field and void nodes get the matching builtin name as a plain string. Other node
			// kinds, and values with no builtin name, fall back to reflective writing of
			// TestingEnabled and WritingEnabled. Every value built through the constructor or the
			// setters matches one of the four builtins.
			if (node is OTFieldNode || node is OTVoidNode)
			{
				if (s_builtinModes.Values.Contains(this))
				{
					// A lambda inside a struct member cannot capture this, so the value is first
					// copied into a local.
					DepthBufferMode dbm = this;
					// This search uses the same match that Contains just found, so First cannot
					// throw here.
					s.Write(node, s_builtinModes.First(kvp => kvp.Value == dbm).Key);
				}
				else
					s.ReflectiveWrite(node, this, member: member);
			}
			else
				s.ReflectiveWrite(node, this, member: member);
		}

		/// <summary>
		/// Any byte is accepted, including bits other than the two flags. Such values compare
		/// unequal to every builtin.
		/// </summary>
		void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(
			BinarySerializer s,
			BinaryReader source,
			ProgressTracker? progressTracker,
			MemberInfo? member)
			=> _flags = source.ReadByte();
		void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(
			ObjectBitsSerializer s,
			OBNode source,
			ProgressTracker? progressTracker,
			MemberInfo? member)
		{
			using (BinaryReader reader = source.GetDataReader())
				_flags = reader.ReadByte();
		}
		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(
			ObjectTextSerializer s,
			IOTNode source,
			ProgressTracker? progressTracker,
			MemberInfo? member)
		{
			// A field node must hold one of the builtin names, matched ignoring case. An unknown
			// name makes the dictionary indexer throw KeyNotFoundException.
			if (source is OTFieldNode node)
				_flags = s_builtinModes[s.Read<string>(node)!]._flags;
			else
			{
				// The struct is boxed so the reflective reader sets properties on one shared heap
				// copy, which is then unboxed below. Passing the struct directly would hand over a
				// copy and lose the writes. The read starts from both flags false, which matches
				// DefaultValue=false for omitted members.
				object dbm = default(DepthBufferMode);
				s.ReflectiveRead(source, dbm, member: member);
				_flags = ((DepthBufferMode)dbm)._flags;
			}
		}

		/// <summary>
		/// The equality operator.
		/// </summary>
		/// <param name="dbm1">The first value.</param>
		/// <param name="dbm2">The second value.</param>
		/// <returns><see langword="true"/> if the two values are equal;
		/// <see langword="false"/> otherwise.</returns>
		public static bool operator ==(DepthBufferMode dbm1, DepthBufferMode dbm2)
			=> dbm1.Equals(dbm2);
		/// <summary>
		/// The inequality operator.
		/// </summary>
		/// <param name="dbm1">The first value.</param>
		/// <param name="dbm2">The second value.</param>
		/// <returns><see langword="false"/> if the two values are equal;
		/// <see langword="true"/> otherwise.</returns>
		public static bool operator !=(DepthBufferMode dbm1, DepthBufferMode dbm2)
			=> !dbm1.Equals(dbm2);
		/// <summary>
		/// An explicit conversion operator.
		/// </summary>
		/// <param name="dbm">The depth buffer mode value.</param>
		public static explicit operator byte(DepthBufferMode dbm) => dbm._flags;
	}
}
