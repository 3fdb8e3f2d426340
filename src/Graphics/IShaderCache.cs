namespace Ixmeno.Graphics;

/// <summary>
/// A store of compiled shaders that a <see cref="ShaderFactory"/> may use to load shaders
/// containing tokens.
/// </summary>
public interface IShaderCache
{
}
