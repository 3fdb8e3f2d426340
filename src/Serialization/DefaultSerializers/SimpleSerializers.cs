using Ixmeno.Input;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;

using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Ixmeno.Serialization.DefaultSerializers {
	/// <summary>
	/// Serializes the <see cref="Int16"/> type.
	/// </summary>
	[DefaultSerializer]
	public class Int16Serializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer {
		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanWrite(Type type) {
			return type == typeof(Int16);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="writer"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			// BinaryWriter stores an Int16 as exactly 2 little-endian bytes. The binary Read must
			// consume the same 2 bytes with ReadInt16.
			writer.Write((Int16)obj);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="node"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			// The data writer is disposed once the value is written. The node's data holds just
			// the 2 bytes of the short.
			using (BinaryWriter writer = node.GetDataWriter()) {
				writer.Write((Int16)obj);
			}
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="node"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			// Invariant culture keeps the text the same on every machine. For example, -1200 is
			// written as "-1200", with no group separators or locale-specific minus sign.
			OTFieldNode.Replace(node, ((Int16)obj).ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanRead(Type type) {
			return type == typeof(Int16);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object? Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			return reader.ReadInt16();
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="node"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			// The node's data must be the 2 bytes written by the bit-node Write. Data of another
			// width gives a wrong value or an end-of-stream error.
			return node.GetDataReader().ReadInt16();
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="node"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			if (node is OTFieldNode fn) {
				// NumberStyles.Integer allows surrounding white space and a leading sign, but not
				// thousands separators. So " -5 " parses, while "1,000" or an out-of-range "40000"
				// falls through to the expression evaluator.
				if (Int16.TryParse(fn.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out Int16 value)) {
					return value;
				} else {
					// Any text that is not a plain in-range integer is handed to the evaluator.
					// Whether such text is accepted depends on the evaluator, not on this method.
					return ExpressionEvaluator.Evaluate<Int16>(fn);
				}
			} else {
				// Only field nodes carry a scalar value. Any other node kind fails, and the
				// message includes the node's path with its file.
				throw new DeserializeException("Cannot read short from non-Field node at path \"" + node.PathWithFile + "\".");
			}
		}
	}

	/// <summary>
	/// Serializes the <see cref="Int32"/> type.
	/// </summary>
	[DefaultSerializer]
	public class Int32Serializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer {
		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanWrite(Type type) {
			return type == typeof(int);
		}


		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="writer"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			// An int is stored as 4 little-endian bytes, matching ReadInt32 in the binary Read.
			writer.Write((int)obj);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="node"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			// The node's data is exactly the 4 bytes of the int, and the writer is disposed after
			// the write.
			using (BinaryWriter writer = node.GetDataWriter()) {
				writer.Write((int)obj);
			}
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="node"><inheritdoc/></param>
		/// <param name="obj"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			// Text is always written in invariant culture, so 1234567 becomes "1234567" regardless
			// of the machine's locale.
			OTFieldNode.Replace(node, ((int)obj).ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="type"><inheritdoc/></param>
		public bool CanRead(Type type) {
			return type == typeof(int);
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="reader"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object? Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			return reader.ReadInt32();
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="node"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			// This reads the 4 bytes written by the bit-node Write. Shorter data makes ReadInt32
			// throw at the end of the stream.
			return node.GetDataReader().ReadInt32();
		}

		/// <summary>
		/// <inheritdoc/>
		/// </summary>
		/// <param name="s"><inheritdoc/></param>
		/// <param name="node"><inheritdoc/></param>
		/// <param name="type"><inheritdoc/></param>
		/// <param name="progressTracker"><inheritdoc/></param>
		/// <param name="member"><inheritdoc/></param>
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
			if (node is OTFieldNode fn) {
				// A plain signed integer with optional surrounding white space parses directly.
				// Values outside the int range such as "3000000000", and text with separators, go
				// to the evaluator instead.
				if (Int32.TryParse(fn.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)) {
					return value;
				} else {
					// Text that does not parse as a plain integer is evaluated as an expression
					// producing an int.
					return ExpressionEvaluator.Evaluate<int>(fn);
				}
			} else {
				// Non-field nodes cannot hold an int. The error names the node's path with its
				// file so the bad entry can be found.
				throw new DeserializeException("Cannot read int from non-Field node at path \"" + node.PathWithFile + "\".");
			}
		}
	}
}
