using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Serialization;

namespace Ixmeno.Particles;

/// <summary>
/// Draws each particle as a square quad centred on its "location" (Vector2), turned by its "rot"
/// (Float, radians), with its "scale" (Float) as the side length and its "color" (Color) on all
/// four corners, showing the whole texture of the system's material.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
[SerialDerivedType(TypeName = "QuadRenderer")]
public class QuadParticleRenderer : IParticleRenderer
{
    private static readonly ParticleDataID s_location = ParticleDataID.Allocate("location");
    private static readonly ParticleDataID s_rotation = ParticleDataID.Allocate("rot");
    private static readonly ParticleDataID s_scale = ParticleDataID.Allocate("scale");
    private static readonly ParticleDataID s_color = ParticleDataID.Allocate("color");

    /// <summary>
    /// One quad per particle, plus the data pointers PreUpdateGeometry fetched for the refresh
    /// that follows it.
    /// </summary>
    private unsafe class QuadGeometry : IDisposable
    {
        public readonly GraphicsList<Quad> Quads;
        public Vector2* Locations;
        public float* Rotations;
        public float* Scales;
        public Color* Colors;

        public QuadGeometry(GraphicsManager gfx, int count)
        {
            Quads = new GraphicsList<Quad>(gfx, Math.Max(count, 1), PerformanceMode.Dynamic);
            for (int i = 0; i < count; i++)
                Quads.AllocOne();
        }

        public void Dispose() => Quads.Dispose();
    }

    /// <summary>
    /// Each chunk writes only its own quads and reads only particle data.
    /// </summary>
    public bool AllowMultithreading => true;

    public object CreateGeometry(GraphicsManager gfx, int count) => new QuadGeometry(gfx, count);

    public void AllocateGeometry(object geometry, int count)
    {
        var quads = ((QuadGeometry)geometry).Quads;
        for (int i = 0; i < count; i++)
            quads.AllocOne();
    }

    /// <summary>
    /// The list removes quads the same two ways the state removes particle data, so quad i stays
    /// with particle i.
    /// </summary>
    public void DeleteGeometry(object geometry, int startIndex, int count, ParticleDeleteMode mode)
    {
        if (count == 0)
            return;

        var quads = ((QuadGeometry)geometry).Quads;
        switch (mode)
        {
            case ParticleDeleteMode.Fast:
                quads.FastRemoveRange(startIndex, count);
                break;
            case ParticleDeleteMode.KeepOrder:
                quads.RemoveRange(startIndex, count);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(mode));
        }
    }

    /// <summary>
    /// Fetches the data pointers once, before the range updates, which may run on other threads.
    /// </summary>
    public unsafe void PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry)
    {
        var geom = (QuadGeometry)geometry;
        geom.Locations = (Vector2*)state.GetParticleData(s_location, ParticleDataType.Vector2);
        geom.Rotations = (float*)state.GetParticleData(s_rotation, ParticleDataType.Float);
        geom.Scales = (float*)state.GetParticleData(s_scale, ParticleDataType.Float);
        geom.Colors = (Color*)state.GetParticleData(s_color, ParticleDataType.Color);
    }

    public unsafe void UpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int startIndex, int count)
    {
        var geom = (QuadGeometry)geometry;
        for (int i = startIndex; i < startIndex + count; i++)
        {
            ref Quad quad = ref geom.Quads.GetRef(i);
            Vector2 location = geom.Locations[i];
            float scale = geom.Scales[i];
            quad.SetPosition(new Rect(location.X - (scale / 2), location.Y - (scale / 2), scale, scale), geom.Rotations[i]);
            Color color = geom.Colors[i];
            quad.V1.Color = color;
            quad.V2.Color = color;
            quad.V3.Color = color;
            quad.V4.Color = color;
            quad.SetUVs(Quad.DefaultUVRect);
        }
    }

    public void DrawGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int count)
    {
        ((QuadGeometry)geometry).Quads.Draw(gfx, 0, count);
    }

    /// <summary>
    /// A square of side s turned by r reaches s / 2 * (|cos r| + |sin r|) from its centre along
    /// each axis.
    /// </summary>
    public unsafe Rect CalculateBoundingRect(ParticleSystemState state, int startIndex, int count)
    {
        var locations = (Vector2*)state.GetParticleData(s_location, ParticleDataType.Vector2);
        var rotations = (float*)state.GetParticleData(s_rotation, ParticleDataType.Float);
        var scales = (float*)state.GetParticleData(s_scale, ParticleDataType.Float);

        float left = float.PositiveInfinity, top = float.PositiveInfinity;
        float right = float.NegativeInfinity, bottom = float.NegativeInfinity;
        for (int i = startIndex; i < startIndex + count; i++)
        {
            float extent = MathF.Abs(scales[i]) / 2 * (MathF.Abs(MathF.Cos(rotations[i])) + MathF.Abs(MathF.Sin(rotations[i])));
            Vector2 location = locations[i];
            left = MathF.Min(left, location.X - extent);
            top = MathF.Min(top, location.Y - extent);
            right = MathF.Max(right, location.X + extent);
            bottom = MathF.Max(bottom, location.Y + extent);
        }
        return Rect.FromEdges(left, top, right, bottom);
    }
}
