using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// Loads and post-processes texture data from a file in place of the factory's own loading.
/// Returns null to let the factory load the file itself.
/// </summary>
/// <param name="filepath">The file to load.</param>
/// <param name="p">The post processing to apply.</param>
/// <param name="requirePow2">Whether the data must have power-of-2 dimensions.</param>
/// <param name="sourceSize">The size of the meaningful top-left part of the data.</param>
public delegate TextureData? CustomTextureLoader(string filepath, PostProcessParams p, bool requirePow2, out IntVector2 sourceSize);
