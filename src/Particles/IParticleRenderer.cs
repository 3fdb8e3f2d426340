using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Serialization;

namespace Ixmeno.Particles;

/// <summary>
/// Turns a particle state into geometry and draws it. The geometry object belongs to one
/// particle system and always holds one entry per particle. Named in text by the
/// [SerialDerivedType] of each implementation.
/// </summary>
[SerialBaseType]
public interface IParticleRenderer
{
    /// <summary>
    /// Whether UpdateGeometry and CalculateBoundingRect may run on several threads at once for
    /// different ranges.
    /// </summary>
    bool AllowMultithreading { get; }

    /// <summary>
    /// Creates geometry with entries for count existing particles.
    /// </summary>
    object CreateGeometry(GraphicsManager gfx, int count);

    /// <summary>
    /// Appends entries for count new particles.
    /// </summary>
    void AllocateGeometry(object geometry, int count);

    /// <summary>
    /// Deletes the entries of count particles from startIndex the same way the state deleted them.
    /// </summary>
    void DeleteGeometry(object geometry, int startIndex, int count, ParticleDeleteMode mode);

    /// <summary>
    /// Runs once before the UpdateGeometry calls of one refresh.
    /// </summary>
    void PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry);

    /// <summary>
    /// Rebuilds the entries of count particles from startIndex from their data.
    /// </summary>
    void UpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int startIndex, int count);

    /// <summary>
    /// Draws the first count entries.
    /// </summary>
    void DrawGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int count);

    /// <summary>
    /// Gets the rect that bounds what count particles from startIndex draw.
    /// </summary>
    Rect CalculateBoundingRect(ParticleSystemState state, int startIndex, int count);
}
