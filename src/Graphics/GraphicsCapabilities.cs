using Ixmeno.Geometry;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Contains limits and capabilities of the current graphics device.
	/// </summary>
	public class GraphicsCapabilities
	{
		/// <summary>
		/// The maximum supported size of a texture on this device.
		/// </summary>
		public IntVector2 MaxTextureSize { get; }
		/// <summary>
		/// Whether the graphics device requires that textures have a power-of-2 dimensions
		/// to be used.
		/// </summary>
		public bool RequiresPowerOf2Textures { get; }

		/// <summary>
		/// Creates a new <see cref="GraphicsCapabilities"/>.
		/// </summary>
		public GraphicsCapabilities(IntVector2 maxTextureSize,
			bool requiresPowerOf2Textures)
		{
			// The values are stored as given, with no checks. There are no setters, so they stay
			// fixed for the object's lifetime.
			MaxTextureSize = maxTextureSize;
			RequiresPowerOf2Textures = requiresPowerOf2Textures;
		}
	}
}
