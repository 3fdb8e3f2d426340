using Ixmeno.Serialization;

namespace Ixmeno.Graphics;

/// <summary>
/// The render state that <see cref="GraphicsManager.SetToMaterial"/> applies before drawing.
/// Read and written as a <see cref="Material"/> (the material of a ParticleSystemDef).
/// </summary>
[DeserializeAs(typeof(Material))]
public interface IMaterial
{
    /// <summary>The shader, or null for the default shader.</summary>
    Shader Shader { get; }
    /// <summary>Extra constant values for the shader, or null.</summary>
    ShaderConstantCollection ShaderConstants { get; }
    /// <summary>The texture, or null.</summary>
    Texture Texture { get; }
    /// <summary>The colour constant the shader multiplies by.</summary>
    Color Color { get; }
    /// <summary>How drawn pixels blend with the target.</summary>
    TargetBlendMode TargetBlendMode { get; }
}
