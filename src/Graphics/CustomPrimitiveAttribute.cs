using System;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// An attribute type which may be attached to a struct as a kind of implementation
	/// of <see cref="IPrimitive"/>. One motivation is that structs may not inherit
	/// other types, so the normal <see cref="IPrimitive"/> interface construct cannot
	/// be used to declare the properties of struct-based primitive types, so this
	/// attribute does that instead.
	/// </summary>
	[AttributeUsage(AttributeTargets.Struct)]
	public class CustomPrimitiveAttribute : Attribute
	{
		/// <summary>
		/// The declared underlying primitive type.
		/// </summary>
		public UnderlyingPrimitiveType UnderlyingType { get; }

		/// <summary>
		/// The declared underlying primitive count.
		/// </summary>
		public int UnderlyingCount { get; }

		/// <summary>
		/// The type of the declared vertex struct.
		/// </summary>
		public Type VertexType { get; }

		/// <summary>
		/// The declared index pattern.
		/// </summary>
		public ushort[] IndexPattern { get; }

		/// <summary>
		/// Creates a new <see cref="CustomPrimitiveAttribute"/> with the specified
		/// parameters.
		/// </summary>
		/// <param name="underlyingType">The underlying primitive type.</param>
		/// <param name="underlyingCount">The underlying primitive count.</param>
		/// <param name="vertexType">The type of the vertex struct.</param>
		/// <param name="indexPattern">The index pattern.</param>
		/// <exception cref="ArgumentNullException"><paramref name="indexPattern"/>
		/// was null.</exception>
		public CustomPrimitiveAttribute(UnderlyingPrimitiveType underlyingType,
			int underlyingCount, Type vertexType, ushort[] indexPattern)
		{
			// Only the index pattern is checked for null. The vertex type and counts are stored
			// exactly as given, so a null vertexType or a negative count is accepted here.
			if (indexPattern == null)
				throw new ArgumentNullException("indexPattern");

			UnderlyingType = underlyingType;
			UnderlyingCount = underlyingCount;
			VertexType = vertexType;
			// The array is kept by reference and not copied, so later changes to the caller's
			// array also change the declared pattern.
			IndexPattern = indexPattern;
		}
	}
}
