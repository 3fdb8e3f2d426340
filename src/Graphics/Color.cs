using Ixmeno.Collections;
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Quick;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.SourceGenerators;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Ixmeno.Graphics;

/// <summary>
/// An un-clamped floating point RGBA color. Uses the 0 to 1 range for all values.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[GenerateSwizzles(["R", "G", "B", "A"], typeof(Vector2), ["X", "Y"])]
[GenerateSwizzles(["R", "G", "B", "A"], typeof(Vector3), ["X", "Y", "Z"])]
[GenerateSwizzles(["R", "G", "B", "A"], typeof(Color), ["R", "G", "B", "A"])]
public partial struct Color :
	IObjectTextSerializable, IBaseSerializable<ObjectTextSerializer, ObjectText.IOTNode>,
	IBinarySerializable, IBaseSerializable<BinarySerializer, BinaryWriter>,
	IObjectBitsSerializable, IBaseSerializable<ObjectBitsSerializer, ObjectBits.OBNode>,
	IObjectTextContentDeserializable, IBaseContentDeserializable<ObjectTextSerializer, ObjectText.IOTNode>,
	IBinaryContentDeserializable, IBaseContentDeserializable<BinarySerializer, BinaryReader>,
	IObjectBitsContentDeserializable, IBaseContentDeserializable<ObjectBitsSerializer, ObjectBits.OBNode>,
	IEquatable<Color>, IEquatable<IntColor>, IEquatable<Vector4>, IEquatable<Vector3>,
	IComparable, IComparable<Color>, IComparable<IntColor>, IComparable<Vector4>, IComparable<Vector3>,
	IEditable, IFormattable,
	System.Numerics.IEqualityOperators<Color, Color, bool>,
	System.Numerics.IAdditionOperators<Color, Color, Color>,
	System.Numerics.ISubtractionOperators<Color, Color, Color>,
	System.Numerics.IUnaryNegationOperators<Color, Color>,
	System.Numerics.IMultiplyOperators<Color, Color, Color>,
	System.Numerics.IDivisionOperators<Color, Color, Color>,
	System.Numerics.IModulusOperators<Color, Color, Color>,
	System.Numerics.IAdditiveIdentity<Color, Color>,
	System.Numerics.IMultiplicativeIdentity<Color, Color>
{
	/// <summary>
	/// Zero color, same as black.
	/// </summary>
	public static readonly Color Zero = new Color();

	/// <summary>
	/// Black color, same as zero.
	/// </summary>
	public static readonly Color Black = new Color(0f, 0f, 0f);

	/// <summary>
	/// Red color.
	/// </summary>
	public static readonly Color Red = new Color(1f, 0f, 0f);

	/// <summary>
	/// Green color.
	/// </summary>
	public static readonly Color Green = new Color(0f, 1f, 0f);

	/// <summary>
	/// Blue color.
	/// </summary>
	public static readonly Color Blue = new Color(0f, 0f, 1f);

	/// <summary>
	/// Yellow color.
	/// </summary>
	public static readonly Color Yellow = new Color(1f, 1f, 0f);

	/// <summary>
	/// Orange color.
	/// </summary>
	public static readonly Color Orange = new Color(1f, 0.5f, 0f);

	/// <summary>
	/// Magenta color.
	/// </summary>
	public static readonly Color Magenta = new Color(1f, 0f, 1f);

	/// <summary>
	/// Cyan color.
	/// </summary>
	public static readonly Color Cyan = new Color(0f, 1f, 1f);

	/// <summary>
	/// White color.
	/// </summary>
	public static readonly Color White = new Color(1f, 1f, 1f);

	/// <summary>
	/// Gray color.
	/// </summary>
	public static readonly Color Gray = new Color(0.5f, 0.5f, 0.5f);

	/// <summary>
	/// Transparent white color.
	/// </summary>
	public static readonly Color TransparentWhite = new Color(1f, 1f, 1f, 0f);

	/// <summary>
	/// Static dictionary of named colors mapped to their color instances
	/// </summary>
	public static readonly Dictionary<string, Color> NamedColors = new Dictionary<string, Color>(StringComparer.InvariantCultureIgnoreCase);

	/// <summary>
	/// A white color, used as a multiplicative identity.
	/// </summary>
	static Color System.Numerics.IMultiplicativeIdentity<Color, Color>.MultiplicativeIdentity => White;

	/// <summary>
	/// A zero color used as an additive identity.
	/// </summary>
	static Color System.Numerics.IAdditiveIdentity<Color, Color>.AdditiveIdentity => Zero;

	// Normal color values
	[Serialize(InheritMember = true)]
	[PortableHash]
	public float R;

	[Serialize(InheritMember = true)]
	[PortableHash]
	public float G;

	[Serialize(InheritMember = true)]
	[PortableHash]
	public float B;

	[Serialize(InheritMember = true)]
	[PortableHash]
	public float A;

	static Color()
	{
		// Public static fields are scanned, so every named color declared above, and any added
		// later, is registered under its field name. Field initializers run before this body, so
		// the values read here are already set.
		var fields = typeof(Color).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

		// Add the static read-only colors as named colors.
		foreach(var field in fields)
		{
			// Only Color-typed fields are registered, which skips NamedColors itself. Names
			// compare case-insensitively, so two fields differing only in case would make Add
			// throw and fail type initialization.
			if(field.FieldType == typeof(Color))
			{
				// Zero and Black hold the same value under two names, so a lookup by value may
				// return either name.
				NamedColors.Add(field.Name, (Color)field.GetValue(null));
			}
		}
	}

	/// <summary>
	/// Read a color from a hexadecimal string. The string can be in the format "#RRGGBB" or "#RRGGBBAA".
	/// </summary>
	public static Color FromHex(string hex)
	{
		// Goes through the byte-based IntColor, so each channel lands on a multiple of 1/255.
		return (Color)IntColor.FromHex(hex);
	}

	/// <summary>
	/// Constructs a new color with the given RGBA values.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Color(float r, float g, float b, float a)
	{
		R = r;
		G = g;
		B = b;
		A = a;
	}

	/// <summary>
	/// Constructs a new color with the given RGB values, and an alpha of 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Color(float r, float g, float b)
	{
		R = r;
		G = g;
		B = b;
		A = 1f;
	}

	/// <summary>
	/// Constructs a color from a 4-component vector.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Color(in Vector4 rgba)
	{
		R = rgba.X;
		G = rgba.Y;
		B = rgba.Z;
		A = rgba.W;
	}

	/// <summary>
	/// Constructs a color from a 3-component vector. The alpha is set to 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Color(in Vector3 rgb)
	{
		R = rgb.X;
		G = rgb.Y;
		B = rgb.Z;
		A = 1f;
	}

	/// <summary>
	/// Copies a Color from an IntColor.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Color(IntColor color)
	{
		// Maps 0..255 to 0..1. For example, 255 becomes 1 and 128 becomes about 0.502.
		R = color.R / (float)byte.MaxValue;
		G = color.G / (float)byte.MaxValue;
		B = color.B / (float)byte.MaxValue;
		A = color.A / (float)byte.MaxValue;
	}

	/// <summary>
	/// Deconstructs the color into its red, green, blue, and alpha components.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly void Deconstruct(out float r, out float g, out float b, out float a)
	{
		r = R;
		g = G;
		b = B;
		a = A;
	}

	/// <summary>
	/// Deconstructs the color into its red, green, and blue components (alpha is ignored).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly void Deconstruct(out float r, out float g, out float b)
	{
		r = R;
		g = G;
		b = B;
	}

	/// <summary>
	/// Checks if this color is equal to another object.
	/// </summary>
	public override readonly bool Equals(object? obj) => obj switch
	{
		Color color => Equals(in color),
		IntColor intColor => Equals(intColor),
		Vector3 vector3 => Equals(vector3),
		Vector4 vector4 => Equals(vector4),
		_ => false,
	};

	/// <inheritdoc cref="Equals(Color)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Equals(in Color color) => R.Equals(color.R) && G.Equals(color.G) && B.Equals(color.B) && A.Equals(color.A);
	// The explicit interface forms forward to the `in` overloads, so the struct is not copied on
	// the main path.
	bool IEquatable<Color>.Equals(Color other) => Equals(in other);

	/// <inheritdoc cref="Equals(Color)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Equals(IntColor color) => Equals(new Color(color));

	/// <summary>
	/// Checks if this color is equal to a 4-component vector.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Equals(in Vector4 rgba) => Equals(new Color(rgba));
	// A Vector4 compares as X, Y, Z, W against R, G, B, A.
	bool IEquatable<Vector4>.Equals(Vector4 other) => Equals(in other);

	/// <summary>
	/// Checks if this color is equal to a 3-component vector.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Equals(in Vector3 rgb) => Equals(new Color(rgb));
	// A Vector3 is widened with alpha 1, so it only equals colors that are fully opaque.
	bool IEquatable<Vector3>.Equals(Vector3 other) => Equals(in other);

	/// <summary>
	/// Compares this color to another object.
	/// </summary>
	public readonly int CompareTo(object? obj) => obj switch
	{
		null => 1,
		Color color => CompareTo(color),
		IntColor color => CompareTo(color),
		Vector3 vector3 => CompareTo(vector3),
		Vector4 vector4 => CompareTo(vector4),
		_ => throw new NotSupportedException("Cannot compare a Color to an object of type " + obj.GetType().FullName + "."),
	};

	/// <inheritdoc cref="CompareTo(Color)"/>
	public readonly int CompareTo(in Color color)
	{
		// Ordering is lexicographic: R first, then G, then B, and A only breaks ties.
		if(R.CompareTo(color.R) is var rc && rc != 0)
			return rc;
		if(G.CompareTo(color.G) is var gc && gc != 0)
			return gc;
		if(B.CompareTo(color.B) is var bc && bc != 0)
			return bc;

		// Comparing to a Vector3 or IntColor goes through a Color conversion, so a Vector3 is
		// compared as if its alpha were 1.
		return A.CompareTo(color.A);
	}
	int IComparable<Color>.CompareTo(Color other) => CompareTo(in other);

	/// <inheritdoc cref="CompareTo(Color)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly int CompareTo(IntColor color) => CompareTo(new Color(color));

	/// <summary>
	/// Compares this color to a 4-component vector.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly int CompareTo(in Vector4 rgba) => CompareTo(new Color(rgba));
	int IComparable<Vector4>.CompareTo(Vector4 other) => CompareTo(in other);

	/// <summary>
	/// Compares this color to a 3-component vector.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly int CompareTo(in Vector3 rgb) => CompareTo(new Color(rgb));
	// Same widening as in Equals, with alpha fixed at 1.
	int IComparable<Vector3>.CompareTo(Vector3 other) => CompareTo(in other);

	/// <summary>
	/// Gets a hash code for this color.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override readonly int GetHashCode()
	{
		// The multiply-add may overflow int. Unchecked lets it wrap instead of throwing.
		unchecked
		{
			// 17 and 23 are the usual seed and multiplier for mixing fields. Channel order changes
			// the result, so (1,0,0,1) and (0,1,0,1) hash differently.
			var hash = 17;
			hash = hash * 23 + R.GetHashCode();
			hash = hash * 23 + G.GetHashCode();
			hash = hash * 23 + B.GetHashCode();
			hash = hash * 23 + A.GetHashCode();
			return hash;
		}
	}

	/// <summary>
	/// Returns a string representation of this color.
	/// </summary>
	public override readonly string ToString() => $"{{R={R}, G={G}, B={B}, A={A}}}";

	/// <summary>
	/// Returns a string representation of this color.
	/// </summary>
	public readonly string ToString(string format) => $"{{R={R.ToString(format)}, G={G.ToString(format)}, B={B.ToString(format)}, A={A.ToString(format)}}}";

	/// <summary>
	/// Returns a string representation of this color.
	/// </summary>
	public readonly string ToString(IFormatProvider? provider) => $"{{R={R.ToString(provider)}, G={G.ToString(provider)}, B={B.ToString(provider)}, A={A.ToString(provider)}}}";

	/// <summary>
	/// Returns a string representation of this color.
	/// </summary>
	public readonly string ToString(string? format, IFormatProvider? provider) => $"{{R={R.ToString(format, provider)}, G={G.ToString(format, provider)}, B={B.ToString(format, provider)}, A={A.ToString(format, provider)}}}";

	/// <summary>
	/// Formats the given string using the RGB colors in a pseudo-XML tag.
	/// </summary>
	public readonly string FormatWithXml(string text) => $"<color r=\"{(R * 255f).ToString(CultureInfo.InvariantCulture)}\" g=\"{(G * 255f).ToString(CultureInfo.InvariantCulture)}\" b=\"{(B * 255f).ToString(CultureInfo.InvariantCulture)}\" a=\"{(A * 255f).ToString(CultureInfo.InvariantCulture)}\">{text}</color>";

	/// <summary>
	/// Converts this color to an IntColor.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly IntColor ToIntColor() => new IntColor(this);

	/// <summary>
	/// Converts this color to a Vector3 (RGB).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Vector3 ToVector3() => new Vector3(R, G, B);

	/// <summary>
	/// Converts this color to a Vector4 (RGBA).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Vector4 ToVector4() => new Vector4(R, G, B, A);

	/// <summary>
	/// Converts an RGB color to a value representing the hue, saturation, and value (brightness). 
	/// </summary>
	public readonly void ToHSV(out float hue, out float saturation, out float value)
	{
		// Standard RGB to HSV conversion. Values outside 0..1 pass through un-clamped.
		float min = Mathx.Min(Mathx.Min(R, G), B);
		float max = Mathx.Max(Mathx.Max(R, G), B);
		float delta = max - min;

		// A zero delta means a gray, black or white pixel with no hue. Hue and saturation are both
		// set to 0, which also avoids dividing by delta.
		if(delta != 0f)
		{
			// Checked in order R, G, B, so a tie for max picks the earliest channel.
			if(R == max) // If max is the red channel
			{
				// Between yellow and magenta.
				hue = (G - B) / delta;

				// Make positive if negative.
				if(hue < 0.0)
					hue += 6f;
			}
			else if(G == max) // If max is the green channel
			{
				// Between cyan and yellow.
				hue = (B - R) / delta + 2f;
			}
			else // If max is the blue channel.
			{
				// Between citron and magenta.
				hue = (R - G) / delta + 4f;
			}

			// Maps the 0..6 sector to degrees. For example, (1, 0.5, 0) gives (0.5 - 0) / 1 = 0.5,
			// which is 30 degrees, with saturation 1 and value 1. For (1, 0, 0.5) the sector is
			// -0.5 + 6 = 5.5, which is 330 degrees.
			hue *= 60f;
			// Max is nonzero here: delta is nonzero and min is at most max.
			saturation = delta / max;
		}
		else
		{
			hue = 0f;
			saturation = 0f;
		}

		// Value is the largest channel, even when hue and saturation were zeroed.
		value = max;
	}

	/// <summary>
	/// Converts an RGBA color to a value representing the hue, saturation, and value (brightness). 
	/// <para>Also includes the alpha value as "alpha".</para>
	/// </summary>
	public readonly void ToHSVA(out float hue, out float saturation, out float value, out float alpha)
	{
		// Alpha passes through unchanged and is never touched by the HSV math.
		ToHSV(out hue, out saturation, out value);
		alpha = A;
	}

	/// <summary>
	/// Writes this color to the given node as a value of form:
	/// <code>
	/// Color=(9, 119, 190, 255) ; RGB to byte
	/// Color=Cyan ; As named colors
	/// Color=(204, 102, 255) ; Default alpha
	/// </code>
	/// <para>Group nodes keep their HSV or RGB(A) fields.</para>
	/// </summary>
	readonly void IBaseSerializable<ObjectTextSerializer, ObjectText.IOTNode>.WriteTo(ObjectTextSerializer s, ObjectText.IOTNode node, ProgressTracker progressTracker, System.Reflection.MemberInfo? member)
	{
		// Brute force check to see if this is a named color
		if(node is ObjectText.OTFieldNode field)
		{
			// The struct is copied into a local because `this` cannot be captured by the lambda in
			// a readonly member.
			var color = this;

			// A linear scan over every named color. Only an exact float match writes the name, so
			// a value off by rounding is written as numbers instead.
			if(Algorithms.TryFind(NamedColors, kvp => kvp.Value.Equals(in color), out var namedColor))
			{
				// A named color is written as its bare name, which ReadContentFrom resolves with a
				// case-insensitive lookup.
				field.Value = namedColor.Key;
				return;
			}

			// Blindly map current node to list
			node = ObjectText.OTListNode.Replace(node);
		}

		// Write the elements as a list of byte values
		if(node is ObjectText.OTListNode list)
		{
			// List elements are scaled to 0..255 but kept as floats, so 0.5 is written as 127.5
			// rather than rounded.
			s.WriteToPath(list, "0", R * byte.MaxValue, WriteFlags.None, null, member);
			s.WriteToPath(list, "1", G * byte.MaxValue, WriteFlags.None, null, member);
			s.WriteToPath(list, "2", B * byte.MaxValue, WriteFlags.None, null, member);
			// Alpha is left out only when it is 1 and the list did not already hold four elements.
			// An existing four-element list keeps its fourth entry up to date.
			if(!(A.Equals(1) && list.Count < 4))
			{
				s.WriteToPath(list, "3", A * byte.MaxValue, WriteFlags.None, null, member);
			}
		}
		// Groups can have HSV or rgb fields
		else
		{
			// Any other node kind is replaced by a group, so the HSV and RGB field checks below
			// always run against a group.
			if(node is not ObjectText.OTGroupNode)
			{
				node = ObjectText.OTGroupNode.Replace(node, null, null);
			}

			// Huesaturationvalue structure?
			if(node.ExistsAtPath("H", true) && node.ExistsAtPath("S", true) && node.ExistsAtPath("V", true))
			{
				// Writes H, S, V only when the node already has all three, which keeps the layout
				// the file already used.
				ToHSV(out float hue, out float saturation, out float value);
				s.WriteToPath(node, "H", hue, WriteFlags.None, null, member);
				s.WriteToPath(node, "S", saturation, WriteFlags.None, null, member);
				s.WriteToPath(node, "V", value, WriteFlags.None, null, member);
			}
			// Red green blue structure, byte or floating point per channel
			else
			{
				// An existing byte-scaled R is kept as R. Otherwise the float form Rf is written.
				// G and B below follow the same rule, each on its own.
				if(node.ExistsAtPath("R", true))
				{
					s.WriteToPath(node, "R", R * byte.MaxValue, WriteFlags.None, null, member);
				}
				else
				{
					s.WriteToPath(node, "Rf", R, WriteFlags.None, null, member);
				}

				if(node.ExistsAtPath("G", true))
				{
					s.WriteToPath(node, "G", G * byte.MaxValue, WriteFlags.None, null, member);
				}
				else
				{
					s.WriteToPath(node, "Gf", G, WriteFlags.None, null, member);
				}

				if(node.ExistsAtPath("B", true))
				{
					s.WriteToPath(node, "B", B * byte.MaxValue, WriteFlags.None, null, member);
				}
				else
				{
					s.WriteToPath(node, "Bf", B, WriteFlags.None, null, member);
				}
			}

			// RGBA or HSVA
			if(node.ExistsAtPath("A", true))
			{
				// Alpha follows the same choice between A (byte) and Af (float), in both the HSV
				// and the RGB layouts.
				s.WriteToPath(node, "A", A * byte.MaxValue, WriteFlags.None, null, member);
			}
			else
			{
				s.WriteToPath(node, "Af", A, WriteFlags.None, null, member);
			}
		}
	}

	/// <summary>
	/// Writes this color to the given data writer as 4 contiguous 32-bit floating point values.
	/// <para>Order is R, G, B, A.</para>
	/// </summary>
	readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker, System.Reflection.MemberInfo? member)
	{
		// Just pack the floats
		writer.Write(R);
		// The field order R, G, B, A here must match the reads in ReadContentFrom.
		writer.Write(G);
		writer.Write(B);
		writer.Write(A);
	}

	// Writes the same four 32-bit floats as the binary form, 16 bytes in RGBA order.
	readonly void IBaseSerializable<ObjectBitsSerializer, ObjectBits.OBNode>.WriteTo(ObjectBitsSerializer s, ObjectBits.OBNode node, ProgressTracker progressTracker, System.Reflection.MemberInfo? member)
	{
		// Write the elements as binary.
		using(var writer = node.GetDataWriter())
		{
			// Write a list of floating point values in RGBA order.
			writer.Write(R);
			// The order must match the ObjectBits ReadContentFrom.
			writer.Write(G);
			writer.Write(B);
			writer.Write(A);
		}
	}

	/// <summary>
	/// Reads this color from the given node. 
	/// <para>Accepts either an RGB(A) structure (byte or float), or a HSV structure (float hue, saturation, value)</para>
	/// </summary>
	void IBaseContentDeserializable<ObjectTextSerializer, ObjectText.IOTNode>.ReadContentFrom(ObjectTextSerializer s, ObjectText.IOTNode source, ProgressTracker progressTracker, System.Reflection.MemberInfo? member)
	{
		// If the node is a field, try to read the color from a named string
		if(source is ObjectText.OTFieldNode node)
		{
			// The name is looked up case-insensitively, because NamedColors uses the invariant
			// ignore-case comparer.
			string colorName = node.Value;

			// On failure TryGetValue sets this to default before the exception is thrown.
			if(!NamedColors.TryGetValue(colorName, out this))
			{
				// A field node holds only a name. A numeric value in a field node is not parsed.
				throw new DeserializeException($"Unrecognized color name '{colorName}' in node at path '{source.PathWithFile}'.");
			}
		}
		// Unpack the four sequential elements as R, G, B, A
		else if(source is ObjectText.OTListNode list)
		{
			// Must have 3 or 4 elements
			if(list.Count == 3 || list.Count == 4)
			{
				// Elements are byte values
				R = s.Read<float>(list[0], ReadFlags.None, null, member) / byte.MaxValue;
				// List entries are byte-scaled, so 255 reads as 1. Any other element count is
				// rejected below.
				G = s.Read<float>(list[1], ReadFlags.None, null, member) / byte.MaxValue;
				B = s.Read<float>(list[2], ReadFlags.None, null, member) / byte.MaxValue;
				// A three-element list means the color is opaque.
				A = list.Count < 4 ? 1 : s.Read<float>(list[3], ReadFlags.None, null, member) / byte.MaxValue;
			}
			else
			{
				throw new DeserializeException($"Unable to read a Color from node at path '{source.PathWithFile}'.");
			}
		}
		// Groups can have HSV or rgb fields
		else if(source is ObjectText.OTGroupNode group)
		{
			// Huesaturationvalue structure?
			if(group.Contains("H") && group.Contains("S") && group.Contains("V"))
			{
				// The HSV fields are floats and are not divided by 255. Hue is in degrees, as
				// FromHSV expects.
				var h = s.Read<float>(group["H"], ReadFlags.None, null, member);
				var sa = s.Read<float>(group["S"], ReadFlags.None, null, member);
				var v = s.Read<float>(group["V"], ReadFlags.None, null, member);
				// Only RGB is replaced. A is set from the group's A or Af field below, or defaults
				// to 1.
				this.RGB = Color.FromHSV(h, sa, v).RGB;
			}
			// Red green blue structure?
			else
			{
				// Byte-scaled R takes precedence over float Rf when both are present. A missing
				// channel fails the whole read.
				if(group.Contains("R"))
				{
					R = s.Read<float>(group["R"], ReadFlags.None, null, member) / byte.MaxValue;
				}
				else if(group.Contains("Rf"))
				{
					R = s.Read<float>(group["Rf"], ReadFlags.None, null, member);
				}
				else
				{
					throw new DeserializeException($"Unable to read a Color from node at path '{source.PathWithFile}'.");
				}

				if(group.Contains("G"))
				{
					G = s.Read<float>(group["G"], ReadFlags.None, null, member) / byte.MaxValue;
				}
				else if(group.Contains("Gf"))
				{
					G = s.Read<float>(group["Gf"], ReadFlags.None, null, member);
				}
				else
				{
					throw new DeserializeException($"Unable to read a Color from node at path '{source.PathWithFile}'.");
				}

				if(group.Contains("B"))
				{
					B = s.Read<float>(group["B"], ReadFlags.None, null, member) / byte.MaxValue;
				}
				else if(group.Contains("Bf"))
				{
					B = s.Read<float>(group["Bf"], ReadFlags.None, null, member);
				}
				else
				{
					throw new DeserializeException($"Unable to read a Color from node at path '{source.PathWithFile}'.");
				}
			}

			// RGBA or HSVA
			if(group.Contains("A"))
			{
				// A is byte-scaled and Af is float, the same pairing as the RGB fields.
				A = s.Read<float>(group["A"], ReadFlags.None, null, member) / byte.MaxValue;
			}
			else if(group.Contains("Af"))
			{
				A = s.Read<float>(group["Af"], ReadFlags.None, null, member);
			}
			else
			{
				// Default alpha value
				A = 1;
			}
		}
		else
		{
			// Any node that is not a field, list or group cannot hold a color.
			throw new DeserializeException($"Unable to read a Color from node at path '{source.PathWithFile}'.");
		}
	}

	void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker, System.Reflection.MemberInfo? member)
	{
		// Reads four 32-bit floats in RGBA order, matching the binary WriteTo.
		R = source.ReadSingle();
		G = source.ReadSingle();
		B = source.ReadSingle();
		A = source.ReadSingle();
	}

	void IBaseContentDeserializable<ObjectBitsSerializer, ObjectBits.OBNode>.ReadContentFrom(ObjectBitsSerializer s, ObjectBits.OBNode source, ProgressTracker progressTracker, System.Reflection.MemberInfo? member)
	{
		// Read the elements as binary.
		using(var reader = source.GetDataReader())
		{
			// Read a list of floating point values in RGBA order.
			R = reader.ReadSingle();
			// The order must match the ObjectBits WriteTo.
			G = reader.ReadSingle();
			B = reader.ReadSingle();
			A = reader.ReadSingle();
		}
	}

	/// <summary>
	/// Computes the minimum of two colors component-wise.
	/// </summary>
	public static Color Min(in Color a, in Color b)
	{
		// Each channel is chosen independently, so the result may be a color that neither input
		// holds.
		return new Color(
			Mathx.Min(a.R, b.R),
			Mathx.Min(a.G, b.G),
			Mathx.Min(a.B, b.B),
			Mathx.Min(a.A, b.A)
		);
	}

	/// <summary>
	/// Computes the maximum of two colors component-wise.
	/// </summary>
	public static Color Max(in Color a, in Color b)
	{
		return new Color(
			Mathx.Max(a.R, b.R),
			Mathx.Max(a.G, b.G),
			Mathx.Max(a.B, b.B),
			Mathx.Max(a.A, b.A)
		);
	}

	/// <summary>
	/// Creates a new color from a hue (0 to 360), saturation (0 to 1), and value (0 to 1) representation.
	/// <para>Alpha will be set to 1.</para>
	/// </summary>
	public static Color FromHSV(float hue, float saturation, float value)
	{
		// Alpha is fixed at 1, so the result is always opaque.
		return FromHSVA(hue, saturation, value, 1);
	}

	/// <summary>
	/// Creates a new color from a hue (0 to 360), saturation (0 to 1), value (0 to 1), and alpha (0 to 1) representation.
	/// </summary>
	public static Color FromHSVA(float hue, float saturation, float value, float alpha)
	{
		// Every channel is assigned in one of the branches below, which satisfies definite
		// assignment for `c`.
		Color c;
		c.A = alpha;

		// Chroma (what percentage of the color is in use)
		float chroma = saturation * value;

		// Splits the hue into six 60-degree sectors, numbered 0 to 5.
		float hue60 = hue / 60f;

		// Formula to convert HSV to RGB
		float x = chroma * (1 - Mathx.Abs(hue60 % 2 - 1));

		// For example, with hue 30, saturation 1 and value 1: chroma is 1, hue60 is 0.5, x = 1 *
		// (1 - |0.5 - 1|) = 0.5, which gives (1, 0.5, 0).
		if(hue60 < 1) { c.R = chroma; c.G = x; c.B = 0; }
		else if(hue60 < 2) { c.R = x; c.G = chroma; c.B = 0; }
		else if(hue60 < 3) { c.G = chroma; c.B = x; c.R = 0; }
		else if(hue60 < 4) { c.G = x; c.B = chroma; c.R = 0; }
		else if(hue60 < 5) { c.R = x; c.B = chroma; c.G = 0; }
		else if(hue60 <= 6) { c.R = chroma; c.B = x; c.G = 0; }
		else { c.R = 0; c.G = 0; c.B = 0; }

		// Lifts every channel by value - chroma, so the largest channel equals value. Hue 0,
		// saturation 0.5 and value 0.8 gives chroma 0.4 and min 0.4, so the result is (0.8, 0.4,
		// 0.4).
		float min = value - chroma;
		c.R += min;
		c.G += min;
		c.B += min;

		return c;
	}

	/// <summary>
	/// Interpolates between two colors using the HSVA color model. Loops in the shortest direction possible.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color LerpHSVA(in Color from, in Color to, float t)
	{
		// Hue, saturation, value and alpha are blended separately. Grays report hue 0, so blending
		// from a gray starts from red's hue.
		from.ToHSVA(out float fromH, out float fromS, out float fromV, out float fromA);
		to.ToHSVA(out float toH, out float toS, out float toV, out float toA);

		// Hue is interpolated as a direction, so it goes the short way round the circle. It is
		// then wrapped into [0, just below 360) so FromHSVA always lands in a valid sector.
		return Color.FromHSVA(
			Mathx.Wrap(Direction.Lerp(Direction.FromDegrees(fromH), Direction.FromDegrees(toH), t).ToDegrees(), 0f, Mathx.BitDecrement(360f)),
			Mathx.Lerp(fromS, toS, t),
			Mathx.Lerp(fromV, toV, t),
			Mathx.Lerp(fromA, toA, t)
		);
	}

	/// <see cref="Mathx.EaseIn(in float, in float, float)"/>
	public static Color EaseIn(in Color from, in Color to, float t)
	{
		// Each channel is eased independently in RGBA space.
		return new Color(
			Mathx.EaseIn(from.R, to.R, t),
			Mathx.EaseIn(from.G, to.G, t),
			Mathx.EaseIn(from.B, to.B, t),
			Mathx.EaseIn(from.A, to.A, t)
		);
	}

	/// <see cref="Mathx.EaseIn(in float, in float, float)"/>
	public static Color EaseInHSVA(in Color from, in Color to, float t)
	{
		// Same as LerpHSVA, but with an ease-in curve on every component.
		from.ToHSVA(out float fromH, out float fromS, out float fromV, out float fromA);
		to.ToHSVA(out float toH, out float toS, out float toV, out float toA);

		return Color.FromHSVA(
			Mathx.Wrap(Direction.EaseIn(Direction.FromDegrees(fromH), Direction.FromDegrees(toH), t).ToDegrees(), 0f, Mathx.BitDecrement(360f)),
			Mathx.EaseIn(fromS, toS, t),
			Mathx.EaseIn(fromV, toV, t),
			Mathx.EaseIn(fromA, toA, t)
		);
	}

	/// <see cref="Mathx.EaseOut(in float, in float, float)"/>
	public static Color EaseOut(in Color from, in Color to, float t)
	{
		return new Color(
			Mathx.EaseOut(from.R, to.R, t),
			Mathx.EaseOut(from.G, to.G, t),
			Mathx.EaseOut(from.B, to.B, t),
			Mathx.EaseOut(from.A, to.A, t)
		);
	}

	/// <see cref="Mathx.EaseOut(in float, in float, float)"/>
	public static Color EaseOutHSVA(in Color from, in Color to, float t)
	{
		// Same as LerpHSVA, but with an ease-out curve on every component.
		from.ToHSVA(out float fromH, out float fromS, out float fromV, out float fromA);
		to.ToHSVA(out float toH, out float toS, out float toV, out float toA);

		return Color.FromHSVA(
			Mathx.Wrap(Direction.EaseOut(Direction.FromDegrees(fromH), Direction.FromDegrees(toH), t).ToDegrees(), 0f, Mathx.BitDecrement(360f)),
			Mathx.EaseOut(fromS, toS, t),
			Mathx.EaseOut(fromV, toV, t),
			Mathx.EaseOut(fromA, toA, t)
		);
	}

	/// <see cref="Mathx.EaseInOut(in float, in float, float)"/>
	public static Color EaseInOut(in Color from, in Color to, float t)
	{
		return new Color(
			Mathx.EaseInOut(from.R, to.R, t),
			Mathx.EaseInOut(from.G, to.G, t),
			Mathx.EaseInOut(from.B, to.B, t),
			Mathx.EaseInOut(from.A, to.A, t)
		);
	}

	/// <see cref="Mathx.EaseInOut(in float, in float, float)"/>
	public static Color EaseInOutHSVA(in Color from, in Color to, float t)
	{
		// Same as LerpHSVA, but with an ease-in-out curve on every component.
		from.ToHSVA(out float fromH, out float fromS, out float fromV, out float fromA);
		to.ToHSVA(out float toH, out float toS, out float toV, out float toA);

		return Color.FromHSVA(
			Mathx.Wrap(Direction.EaseInOut(Direction.FromDegrees(fromH), Direction.FromDegrees(toH), t).ToDegrees(), 0f, Mathx.BitDecrement(360f)),
			Mathx.EaseInOut(fromS, toS, t),
			Mathx.EaseInOut(fromV, toV, t),
			Mathx.EaseInOut(fromA, toA, t)
		);
	}

	/// <summary>
	/// Converts the color to a System.Drawing.Color.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator System.Drawing.Color(in Color c)
	{
		// The int cast truncates, so 0.999 * 255 = 254.7 becomes 254. FromArgb throws
		// ArgumentException for results outside 0..255, so un-clamped colors can fail here.
		return System.Drawing.Color.FromArgb((int)(c.A * byte.MaxValue), (int)(c.R * byte.MaxValue), (int)(c.G * byte.MaxValue), (int)(c.B * byte.MaxValue));
	}

	/// <summary>
	/// Converts a System.Drawing.Color to a Color.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in System.Drawing.Color c)
	{
		// The byte channels map to 0..1 exactly, so 255 becomes 1.
		return new Color(c.R / (float)byte.MaxValue, c.G / (float)byte.MaxValue, c.B / (float)byte.MaxValue, c.A / (float)byte.MaxValue);
	}

	/// <summary>
	/// Implicitly converts this Color to a Vector4 (RGBA).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Vector4(in Color c)
	{
		return c.ToVector4();
	}

	/// <summary>
	/// Implicitly converts a Vector4 into a Color. X, Y, Z, W become R, G, B, A.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in Vector4 v)
	{
		return new Color(in v);
	}

	/// <summary>
	/// Explicitly converts this Color to a Vector3 (RGB).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator Vector3(in Color c)
	{
		return c.ToVector3();
	}

	/// <summary>
	/// Implicitly converts a Vector3 into a Color. X, Y, Z become R, G, B.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in Vector3 v)
	{
		return new Color(in v);
	}

	/// <summary>
	/// Implicitly converts this color to a 4-component floating point tuple (R, G, B, A).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator (float, float, float, float)(in Color c)
	{
		return (c.R, c.G, c.B, c.A);
	}

	/// <summary>
	/// Explicitly converts this color to a 3-component floating point tuple (R, G, B).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator (float, float, float)(in Color c)
	{
		return (c.R, c.G, c.B);
	}

	/// <summary>
	/// Implicitly converts a floating point tuple (4) into a color.
	/// Values read as (R, G, B, A).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in (float, float, float, float) tuple)
	{
		return new Color(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4);
	}

	/// <summary>
	/// Implicitly converts a floating point tuple (3) into a color with implicit Alpha (1).
	/// Values read as (R, G, B).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in (float, float, float) tuple)
	{
		return new Color(tuple.Item1, tuple.Item2, tuple.Item3);
	}

	/// <summary>
	/// Implicitly converts this color to a 4-component floating point vector (R, G, B, A).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator System.Numerics.Vector4(in Color c)
	{
		return new System.Numerics.Vector4(c.R, c.G, c.B, c.A);
	}

	/// <summary>
	/// Implicitly converts a 4-component floating point vector into a color, reading X, Y, Z, W as R, G, B, A
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in System.Numerics.Vector4 v)
	{
		return new Color(v.X, v.Y, v.Z, v.W);
	}

	/// <summary>
	/// Explicitly converts this color to a 3-component floating point vector (R, G, B).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator System.Numerics.Vector3(in Color c)
	{
		return new System.Numerics.Vector3(c.R, c.G, c.B);
	}

	/// <summary>
	/// Implicitly converts a 3-component floating point vector into a color, reading X, Y, Z as R, G, B
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in System.Numerics.Vector3 v)
	{
		return new Color(v.X, v.Y, v.Z);
	}

	/// <summary>
	/// Implicitly converts this color to a 4-component floating point vector (R, G, B, A).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator TVector4<float>(in Color c)
	{
		return new TVector4<float>(c.R, c.G, c.B, c.A);
	}

	/// <summary>
	/// Implicitly converts a 4-component floating point vector into a color, reading X, Y, Z, W as R, G, B, A
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in TVector4<float> v)
	{
		return new Color(v.X, v.Y, v.Z, v.W);
	}

	/// <summary>
	/// Explicitly converts this color to a 3-component floating point vector (R, G, B).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator TVector3<float>(in Color c)
	{
		return new TVector3<float>(c.R, c.G, c.B);
	}

	/// <summary>
	/// Implicitly converts a 3-component floating point vector into a color, reading X, Y, Z as R, G, B
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Color(in TVector3<float> v)
	{
		return new Color(v.X, v.Y, v.Z);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator TVector4<Half>(in Color v)
	{
		// Half keeps fewer significant bits, so converting to Half and back may not give the same
		// float.
		return new((Half)v.R, (Half)v.G, (Half)v.B, (Half)v.A);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator Color(in TVector4<Half> v)
	{
		return new((float)v.X, (float)v.Y, (float)v.Z, (float)v.W);
	}


	/// <inheritdoc cref="Color.Equals(Color)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator ==(Color c1, Color c2) => c1.R == c2.R && c1.G == c2.G && c1.B == c2.B && c1.A == c2.A;

	/// <inheritdoc cref="Color.Equals(Color)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator !=(Color c1, Color c2) => c1.R != c2.R || c1.G != c2.G || c1.B != c2.B || c1.A != c2.A;

	/// <summary>
	/// Adds two colors together.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator +(Color c1, Color c2) => new(c1.R + c2.R, c1.G + c2.G, c1.B + c2.B, c1.A + c2.A);

	/// <summary>
	/// Subtracts two colors.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator -(Color c1, Color c2) => new(c1.R - c2.R, c1.G - c2.G, c1.B - c2.B, c1.A - c2.A);

	/// <summary>
	/// Negates this color.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator -(in Color c) => new(-c.R, -c.G, -c.B, -c.A);
	// The generic-math interface forwards to the `in` operator.
	static Color System.Numerics.IUnaryNegationOperators<Color, Color>.operator -(Color value) => -value;

	/// <summary>
	/// Multiplies two colors.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator *(Color c1, Color c2) => new(c1.R * c2.R, c1.G * c2.G, c1.B * c2.B, c1.A * c2.A);

	/// <summary>
	/// Divides a color by another color (component-wise)
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator /(Color numerator, Color denominator) => new(numerator.R / denominator.R, numerator.G / denominator.G, numerator.B / denominator.B, numerator.A / denominator.A);

	/// <summary>
	/// Divides a color by another color (component-wise remainder)
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator %(Color numerator, Color denominator) => new(numerator.R % denominator.R, numerator.G % denominator.G, numerator.B % denominator.B, numerator.A % denominator.A);

	/// <summary>
	/// Multiplies a color by a scalar.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator *(in Color c, float factor) => new(c.R * factor, c.G * factor, c.B * factor, c.A * factor);

	/// <summary>
	/// Multiplies a color by a scalar.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator *(float factor, in Color c) => new(factor * c.R, factor * c.G, factor * c.B, factor * c.A);

	/// <summary>
	/// Divides a color by a scalar.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator /(in Color numerator, float denominator) => new(numerator.R / denominator, numerator.G / denominator, numerator.B / denominator, numerator.A / denominator);

	/// <summary>
	/// Divides a scalar by a color.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator /(float numerator, in Color denominator) => new(numerator / denominator.R, numerator / denominator.G, numerator / denominator.B, numerator / denominator.A);

	/// <summary>
	/// Divides a color by a scalar (remainder).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator %(in Color numerator, float denominator) => new(numerator.R % denominator, numerator.G % denominator, numerator.B % denominator, numerator.A % denominator);

	/// <summary>
	/// Divides a scalar by a color (remainder).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Color operator %(float numerator, in Color denominator) => new(numerator % denominator.R, numerator % denominator.G, numerator % denominator.B, numerator % denominator.A);

	/// <summary>
	/// Colors are edited inline.
	/// </summary>
	readonly EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
	{
		// Inline tells the editor to draw this color in the row itself rather than in a separate
		// panel.
		return EditorFormFactor.Inline;
	}

	/// <summary>
	/// Draws an editor for this color, as RGBA or HSVA values in text fields or sliders.
	/// </summary>
	object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
	{
		// The mode flags are stored per path, so each edited member remembers its own text/slider
		// and RGBA/HSVA choice.
		var useSliders = gui.GetVariable<bool>(curPath + ".useSliders");
		var useHsva = gui.GetVariable<bool>(curPath + ".useHsva");

		// Context menu to choose the editing mode
		ContextMenuRef menu;
		using(gui.ContextMenu(out menu))
		{
			// The flags are read before the menu is drawn. Each item writes only when the click
			// changes the current state.
			bool sliders = (bool)useSliders;
			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Text", !sliders) && sliders)
			{
				useSliders.Value = false;
			}
			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Sliders", sliders) && !sliders)
			{
				useSliders.Value = true;
			}

			gui.MenuSeparator();

			bool hsva = (bool)useHsva;
			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "RGBA", !hsva) && hsva)
			{
				useHsva.Value = false;
			}
			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "HSVA", hsva) && !hsva)
			{
				useHsva.Value = true;
			}
		}

		// The context menu built above is attached to this region, so right-clicking the editor
		// opens the mode menu.
		using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, EditorHelpers.ReadOnly(flags), menu, EditorHelpers.ContextMenuTooltip))
		{
			// Preview of the current color
			gui.Image(new Sprite((Texture)null, this, Vector2.Zero, Rect.Zero), QuickWidgetModifiers.Dock(DockMode.Right), QuickWidgetModifiers.Width(20f));

			if((bool)useHsva)
			{
				ToHSVA(out float hue, out float saturation, out float value, out float alpha);
				// Alpha is edited on a 0..255 scale in HSVA mode as well, and is divided by 255
				// again when the color is rebuilt.
				alpha *= 255f;

				if((bool)useSliders)
				{
					SliderField(gui, "H:", ref hue, 360f, 10f, "0.00");
					SliderField(gui, "S:", ref saturation, 1f, 0.1f, "0.00");
					SliderField(gui, "V:", ref value, 1f, 0.1f, "0.00");
					SliderField(gui, "A:", ref alpha, 255f, 25.5f, "0.0");
				}
				else
				{
					using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0f, 0f)))
					{
						EditField(gui, "H:", ref hue);
						EditField(gui, "S:", ref saturation);
					}
					using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0f, 0f)))
					{
						EditField(gui, "V:", ref value);
						EditField(gui, "A:", ref alpha);
					}
				}

				// The color is rebuilt every frame from the possibly edited fields, so the HSV
				// round trip applies even when nothing changed.
				this = FromHSVA(hue, saturation, value, alpha / 255f);
			}
			else
			{
				// Edit as byte values
				float r = R * 255f;
				float g = G * 255f;
				float b = B * 255f;
				float a = A * 255f;

				if((bool)useSliders)
				{
					SliderField(gui, "R:", ref r, 255f, 25.5f, "0.0");
					SliderField(gui, "G:", ref g, 255f, 25.5f, "0.0");
					SliderField(gui, "B:", ref b, 255f, 25.5f, "0.0");
					SliderField(gui, "A:", ref a, 255f, 25.5f, "0.0");
				}
				else
				{
					using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0f, 0f)))
					{
						EditField(gui, "R:", ref r);
						EditField(gui, "G:", ref g);
					}
					using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0f, 0f)))
					{
						EditField(gui, "B:", ref b);
						EditField(gui, "A:", ref a);
					}
				}

				// The RGBA fields are edited on a 0..255 scale, so each value is divided back into
				// 0..1 here.
				R = r / 255f;
				G = g / 255f;
				B = b / 255f;
				A = a / 255f;
			}
		}

		// The edited value is returned as a boxed copy, because the editor receives the struct by
		// value.
		return this;

		// A labelled slider taking half of the row
		static void SliderField(QuickGui gui, string label, ref float field, float max, float increment, string format)
		{
			// Each field takes 50% of the width, so two fields share a row.
			using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0f, 0f)))
			{
				gui.Label(label, QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24f));
				gui.HorizontalScrollBar(ref field, QuickWidgetModifiers.MinValue(0f), QuickWidgetModifiers.MaxValue(max), QuickWidgetModifiers.IncrementAmount(increment), QuickWidgetModifiers.PageSize(increment), QuickWidgetModifiers.ShowValueText, QuickWidgetModifiers.ValueTextFormat(format));
			}
		}

		// A labelled number field taking half of the row
		static void EditField(QuickGui gui, string label, ref float field)
		{
			using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0f, 0f)))
			{
				gui.Label(label, QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24f));
				gui.SingleEditField(ref field);
			}
		}
	}
}
