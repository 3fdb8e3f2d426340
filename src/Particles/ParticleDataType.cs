namespace Ixmeno.Particles;

/// <summary>
/// The element type of a particle data array. The values run from 0 in this order, because the
/// particle state indexes its per-type arrays with them.
/// </summary>
public enum ParticleDataType
{
    Float,
    /// <summary>An angle in radians, stored as a float.</summary>
    Angle,
    Vector2,
    Vector3,
    Vector4,
    /// <summary>A colour, stored as four floats.</summary>
    Color,
    Int,
    IntVector2,
    IntVector3,
    IntVector4,
}
