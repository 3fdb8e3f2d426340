namespace Ixmeno.Graphics;

/// <summary>
/// The value type of a shader constant.
/// </summary>
public enum ShaderConstantType
{
    Bool,
    Int,
    Float,
    Vector2,
    Vector3,
    Vector4,
    Color,
    Matrix,
    Texture,
}
