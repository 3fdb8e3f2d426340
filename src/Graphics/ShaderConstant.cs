using System;
using System.IO;
using Ixmeno.Geometry;
using ValmeLia;
using Ixmeno.Serialization;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.Base;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A constant declared by a <see cref="Shader"/>: its name, value type and the ID under which
	/// <see cref="GraphicsManager"/> stores its value.
	/// </summary>
	public class ShaderConstant
	{
		/// <summary>
		/// The shader that declares the constant.
		/// </summary>
		public Shader Shader { get; }

		/// <summary>
		/// The name of the constant in the shader source.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The ID that the name and type are allocated under, shared by every shader that declares
		/// the same name and type.
		/// </summary>
		public ShaderConstantID ID { get; }

		/// <summary>
		/// The value type of the constant.
		/// </summary>
		public ShaderConstantType Type { get; }

		/// <summary>
		/// The CLR type of the constant's values.
		/// </summary>
		public Type SystemType { get; }

		/// <summary>
		/// Allocates the ID of the name and type, so values can also be set and read by name.
		/// </summary>
		public ShaderConstant(Shader shader, string name, ShaderConstantType type)
		{
			Shader = shader ?? throw new ArgumentNullException(nameof(shader));
			Name = name ?? throw new ArgumentNullException(nameof(name));
			Type = type;
			SystemType = type.ToSystemType();
			ID = ShaderConstantID.Allocate(name, type);
		}
	}

	/// <summary>
	/// An event to indicate that a <see cref="ShaderConstant"/> has been updated, which
	/// way may be used by <see cref="ShaderProgram"/>s bound to that
	/// <see cref="ShaderConstant"/>.
	/// </summary>
	public class ShaderConstantEventArgs : EventArgs
	{
		/// <summary>
		/// The ID of the updated <see cref="ShaderConstant"/>.
		/// </summary>
		public ShaderConstantID ID { get; }

		/// <summary>
		/// The value type of the updated <see cref="ShaderConstant"/>.
		/// </summary>
		public ShaderConstantType Type { get; }

		/// <summary>
		/// Creates a new <see cref="ShaderConstantEventArgs"/> with the specified
		/// parameters.
		/// </summary>
		/// <param name="id">The ID of the updated <see cref="ShaderConstant"/>.</param>
		/// <param name="type">The value type of the updated
		/// <see cref="ShaderConstant"/>.</param>
		public ShaderConstantEventArgs(ShaderConstantID id, ShaderConstantType type)
		{
			ID = id;
			Type = type;
		}
	}

	/// <summary>
	/// Class for extension methods relating to graphics.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Converts a <see cref="ShaderConstantType"/> to its corresponding system type.
		/// </summary>
		/// <param name="sct">The <see cref="ShaderConstantType"/> value.</param>
		/// <returns>The corresponding system type.</returns>
		/// <exception cref="NotSupportedException"><paramref name="sct"/> specified an
		/// unknown <see cref="ShaderConstantType"/>.</exception>
		public static Type ToSystemType(this ShaderConstantType sct)
		{
			// Each ShaderConstantType maps to exactly one CLR type. A new enum member needs an arm
			// here, otherwise converting it throws NotSupportedException.
			return sct switch
			{
				ShaderConstantType.Bool => typeof(bool),
				ShaderConstantType.Int => typeof(int),
				ShaderConstantType.Float => typeof(float),
				ShaderConstantType.Vector2 => typeof(Vector2),
				ShaderConstantType.Vector3 => typeof(Vector3),
				ShaderConstantType.Vector4 => typeof(Vector4),
				ShaderConstantType.Color => typeof(Color),
				ShaderConstantType.Matrix => typeof(Matrix),
				ShaderConstantType.Texture => typeof(Texture),
				_ => throw new NotSupportedException($"Unknown ShaderConstantType '{sct}'.")
			};
		}

		/// <summary>
		/// Writes a color to a <see cref="BinaryWriter"/> object.
		/// </summary>
		/// <param name="writer">The <see cref="BinaryWriter"/> object to write to.
		/// </param>
		/// <param name="c">The color.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> was
		/// null.</exception>
		public static void Write(this BinaryWriter writer, Color c)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));

			// ReadColor consumes four floats in this same R, G, B, A order, so the two methods
			// have to stay paired.
			writer.Write(c.R);
			writer.Write(c.G);
			writer.Write(c.B);
			writer.Write(c.A);
		}
		/// <summary>
		/// Writes an integer-based color to a <see cref="BinaryWriter"/> object.
		/// </summary>
		/// <param name="writer">The <see cref="BinaryWriter"/> object to write to.
		/// </param>
		/// <param name="c">The color.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> was
		/// null.</exception>
		public static void Write(this BinaryWriter writer, IntColor c)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));

			// ReadIntColor reads the components back as one byte each, in this same R, G, B, A
			// order.
			writer.Write(c.R);
			writer.Write(c.G);
			writer.Write(c.B);
			writer.Write(c.A);
		}
		
		/// <summary>
		/// Reads a color from a <see cref="BinaryReader"/> object.
		/// </summary>
		/// <param name="reader">The <see cref="BinaryReader"/> object to read from.
		/// </param>
		/// <returns>The color.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="reader"/> was
		/// null.</exception>
		public static Color ReadColor(this BinaryReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			// C# evaluates arguments left to right, so the four reads fill R, G, B and A in the
			// order they were written.
			return new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(),
				reader.ReadSingle());
		}
		/// <summary>
		/// Reads an integer-based color from a <see cref="BinaryReader"/> object.
		/// </summary>
		/// <param name="reader">The <see cref="BinaryReader"/> object to read from.
		/// </param>
		/// <returns>The color.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="reader"/> was
		/// null.</exception>
		public static IntColor ReadIntColor(this BinaryReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			// Arguments are evaluated left to right here too. At one byte per component, a color
			// takes four bytes.
			return new IntColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(),
				reader.ReadByte());
		}
	}
}
