/*
 * Defines the built-in shader constant IDs, each pairing a shader-side name with a value type.
 * Each ID is allocated once, when the class is first initialized, so all renderers share the same
 * instances.
 */
namespace Ixmeno.Graphics;

public static class BuiltinShaderConstantIDs
{
    /// <summary>
    /// Texture and tint color constants used by materials.
    /// </summary>
    public static readonly ShaderConstantID Texture = ShaderConstantID.Allocate("_texture", ShaderConstantType.Texture);
    public static readonly ShaderConstantID Color = ShaderConstantID.Allocate("_color", ShaderConstantType.Color);

    /// <summary>
    /// Per-draw transform, screen size and time values.
    /// </summary>
    public static readonly ShaderConstantID Transform = ShaderConstantID.Allocate("_transform", ShaderConstantType.Matrix);
    public static readonly ShaderConstantID ScreenSize = ShaderConstantID.Allocate("_screenSize", ShaderConstantType.Vector2);
    public static readonly ShaderConstantID Time = ShaderConstantID.Allocate("_time", ShaderConstantType.Float);
    public static readonly ShaderConstantID GameTime = ShaderConstantID.Allocate("_gameTime", ShaderConstantType.Float);

    // CircleRenderer
    public static readonly ShaderConstantID InnerRadius = ShaderConstantID.Allocate("_innerRadius", ShaderConstantType.Float);
    /// <summary>
    /// Ring thickness that CircleRenderer uploads next to its inner radius before each draw.
    /// </summary>
    public static readonly ShaderConstantID Thickness = ShaderConstantID.Allocate("_thickness", ShaderConstantType.Float);

    public static readonly ShaderConstantID BaseSize = ShaderConstantID.Allocate("_baseSize", ShaderConstantType.Vector2);

    public static readonly ShaderConstantID Mode = ShaderConstantID.Allocate("_mode", ShaderConstantType.Int);
}
