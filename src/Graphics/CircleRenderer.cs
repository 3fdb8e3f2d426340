using Ixmeno.Collections;
using Ixmeno.Geometry;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ixmeno.Graphics;

/// <summary>
/// A sprite that renders a colored circle ring.
/// </summary>
[ReflectiveSerialization(Explicit = true), ReflectivePortableHashing(Explicit = true)]
public partial class CircleRenderer : ISprite, IMaterial, IRenderable, IDisposable, IObjectTextSerializable, IObjectTextContentDeserializable
{
    /// <summary>
    /// A circle shader that can be used as the default. This can also be modified to alter all CircleRenderers that use it.
    /// </summary>
    public static Shader DefaultCircleShader { get; } = App.Graphics.Shaders.Create(ValmeLia.Properties.Resources.DefaultCircleShader, "vert", "pix");

    /// <summary>
    /// The quads composing the circle.
    /// </summary>
    private GraphicsList<Quad>? _quads = null;

    /// <summary>
    /// Whether or not the quads need to be recomputed from the circles parameters.
    /// </summary>
    private bool _needsRecomputeQuads = true;

    /// <summary>
    /// The dashes that compose the overall dash/gap pattern.
    /// </summary>
    [Serialize(Optional = true, Alias = "Dashes")]
    [PortableHash]
    private List<CircleDashInfo>? _dashes = null;


    #region IMaterial
    /// <summary>
    /// The shader program being used to generate the circle.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public Shader Shader { get; set; } = DefaultCircleShader;

    /// <summary>
    /// The Shader constants that will be uploaded to the GPU.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public ShaderConstantCollection? ShaderConstants { get; set; }

    /// <summary>
    /// The base color of the circle.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public Color Color { get; set; } = Color.White;

    /// <summary>
    /// The texture to render the Circle with. The result will be multiplied by the color.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public Texture? Texture { get; set; } = null;

    /// <summary>
    /// The blend mode that will be done with the target's pixels.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public TargetBlendMode TargetBlendMode { get; set; } = TargetBlendMode.AlphaBlend;
    #endregion

    #region ISprite
    /// <summary>
    /// The Color of the vertices at the edge of the minimum radius. Defaults to <see cref="Color.White"/>.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public Color InnerVertexColor
    {
        get
        {
            return p_innerVertexColor;
        }
        set
        {
            if (!value.Equals(p_innerVertexColor))
            {
                p_innerVertexColor = value;
                _needsRecomputeQuads = true;
            }
        }
    }
    private Color p_innerVertexColor = Color.White;

    /// <summary>
    /// The color of the vertices at the edge of the maximum radius. Defaults to <see cref="Color.White"/>.
    /// </summary>
    public Color OuterVertexColor
    {
        get
        {
            return p_outerVertexColor;
        }
        set
        {
            if (!value.Equals(p_outerVertexColor))
            {
                p_outerVertexColor = value;
                _needsRecomputeQuads = true;
            }
        }
    }
    private Color p_outerVertexColor = Color.White;

    /// <inheritdoc/>
    /// <remarks>
    /// Getting this property will throw an <see cref="InvalidOperationException"/> if there is no single
    /// color tint for all vertices in the shape.<br/>
    /// Setting this property sets <see cref="InnerVertexColor"/> and
    /// <see cref="OuterVertexColor"/> to the given value.
    /// </remarks>
    [Serialize(Optional = true)]
    [PortableHash]
    public Color VertexColor
    {
        // Throws when the inner and outer colors differ, because no single color exists then.
        get
        {
            var color = InnerVertexColor;
            if (!OuterVertexColor.Equals(color))
                throw new InvalidOperationException($"{nameof(InnerVertexColor)} is not the same as {nameof(OuterVertexColor)}.");
            return color;
        }
        set
        {
            InnerVertexColor = value;
            OuterVertexColor = value;
        }
    }

    /// <inheritdoc/>
    Vector2 ISprite.Size => new(0, 0);

    /// <inheritdoc/>
    [Serialize(Optional = true)]
    [PortableHash]
    public Rect UVRect
    {
        get
        {
            return p_uvRect;
        }
        set
        {
            if (!value.Equals(p_uvRect))
            {
                p_uvRect = value;
                _needsRecomputeQuads = true;
            }
        }
    }
    private Rect p_uvRect = new(0, 0, 1, 1);
    #endregion

    /// <summary>
    /// The inner radius of the circle.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public float InnerRadius
    {
        get
        {
            return p_innerRadius;
        }
        set
        {
            if (!value.Equals(p_innerRadius))
            {
                p_innerRadius = value;
                // Without a dash pattern the quads are built on a unit radius and the shader reads
                // the radius from the constant, so no rebuild is needed. With dashes the cap
                // lengths depend on the real radius.
                if (_dashes?.Count > 0)
                    _needsRecomputeQuads = true;
            }
        }
    }
    private float p_innerRadius = 0f;

    /// <summary>
    /// The thickness of the circle's ring geometry.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public float Thickness
    {
        get
        {
            return p_thickness;
        }
        set
        {
            if (!value.Equals(p_thickness))
            {
                p_thickness = value;
                // Thickness changes only dashed geometry, through the cap lengths and the outer
                // radius. Plain rings take it from the shader constant.
                if (_dashes?.Count > 0)
                    _needsRecomputeQuads = true;
            }
        }
    }
    private float p_thickness = 0f;

    /// <summary>
    /// The outer circle radius. This is the sum of <see cref="InnerRadius"/> and <see cref="Thickness"/>.
    /// </summary>
    public float OuterRadius => InnerRadius + Thickness;

    /// <summary>
    /// The number of quads that compose the circle. Increasing this number causes high quality circles but decreases performance.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public int QuadCount
    {
        get => p_quadCount;
        set
        {
            if (value != p_quadCount)
            {
                p_quadCount = value;
                _needsRecomputeQuads = true;
            }
        }
    }
    private int p_quadCount = 32;


    /// <summary>
    /// The arc section of the circle being rendered.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public Arc Arc
    {
        get
        {
            return p_arc;
        }
        set
        {
            if (!value.Equals(p_arc))
            {
                p_arc = value;
                _needsRecomputeQuads = true;
            }
        }
    }
    private Arc p_arc = Arc.ThreeSixty;

    /// <summary>
    /// The z-coordinate for this circle.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public float Z
    {
        get
        {
            return p_z;
        }
        set
        {
            if (!value.Equals(p_z))
            {
                p_z = value;
                _needsRecomputeQuads = true;
            }
        }
    }
    private float p_z = 0f;

    /// <summary>
    /// Retrieves the number of dash segments composing the dash pattern.
    /// </summary>
    public int DashCount => _dashes?.Count ?? 0;

    /// <summary>
    /// Accesses a dash defined in the dash / gap pattern.
    /// </summary>
    /// <param name="i">The index of the dash.</param>
    /// <returns>The dash at the given index.</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public CircleDashInfo this[int i]
    {
        get => (_dashes ?? throw new ArgumentOutOfRangeException(nameof(i)))[i];
        set
        {
            if (_dashes == null)
                throw new ArgumentOutOfRangeException(nameof(i));
            _dashes[i] = value;
            _needsRecomputeQuads = true;
        }
    }

    /// <summary>
    /// The number of times to repeatedly draw the dash pattern over the same area.
    /// If <see cref="Arc"/> is smaller than 360 degrees, include the start and end of the arc.
    /// </summary>
    [Serialize(Optional = true)]
    [PortableHash]
    public int DashRepeat
    {
        get => p_dashRepeat;
        // Always marks the quads dirty, even when the value is unchanged.
        set
        {
            p_dashRepeat = value;
            _needsRecomputeQuads = true;
        }
    }
    private int p_dashRepeat = 0;

    /// <summary>
    /// Creates a circle graphics.
    /// </summary>
    public CircleRenderer() { }
    /// <summary>
    /// Creates a copy of the given circle graphics.
    /// </summary>
    /// <param name="other"></param>
    public CircleRenderer(CircleRenderer other)
    {
        CopyFrom(other);
    }
    
    /// <summary>
    /// Copying from the sprite first lets the shape values set afterwards win.
    /// </summary>
    public CircleRenderer(ISprite copyFrom, float thickness, float innerRadius, int quadCount)
    {
        CopyFrom(copyFrom);
        Thickness = thickness;
        InnerRadius = innerRadius;
        QuadCount = quadCount;
    }

    public void Dispose()
    {
        _quads?.Dispose();
        GC.SuppressFinalize(this);
    }

    public void CopyFrom(IMaterial material)
    {
        if (material != null)
        {
            // A material with no shader falls back to the shared default circle shader.
            Shader = material.Shader ?? DefaultCircleShader;
            ShaderConstants?.Clear();
            var constants = material.ShaderConstants;
            if (constants?.Count > 0)
            {
                // Creates a collection only when there are constants to copy. Existing entries
                // were cleared just above, so old constants never mix with new ones.
                ShaderConstants ??= constants = new ShaderConstantCollection();
                ShaderConstants.AddRange(material.ShaderConstants);
            }
            Texture = material.Texture;
            Color = material.Color;
            TargetBlendMode = material.TargetBlendMode;
        }
        else
        {
            Shader = DefaultCircleShader;
            ShaderConstants?.Clear();
            Texture = null;
            Color = Color.White;
            TargetBlendMode = TargetBlendMode.AlphaBlend;
        }
    }

    public void CopyFrom(ISprite sprite)
    {
        // The null check is in the IMaterial overload, so a null sprite resets the material values
        // to defaults before the sprite values are zeroed.
        CopyFrom((IMaterial)sprite);
        if (sprite != null)
        {
            if (sprite is CircleRenderer circle)
            {
                InnerVertexColor = circle.InnerVertexColor;
                OuterVertexColor = circle.OuterVertexColor;
            }
            else
                VertexColor = sprite.VertexColor;
            UVRect = sprite.UVRect;
        }
        else
        {
            VertexColor = Color.Zero;
            UVRect = Rect.Zero;
        }
    }

    public void CopyFrom(CircleRenderer other)
    {
        if (other == null)
            throw new ArgumentNullException(nameof(other));
        CopyFrom((ISprite)other);
        Thickness = other.Thickness;
        InnerRadius = other.InnerRadius;
        QuadCount = other.QuadCount;
        Arc = other.Arc;
        Z = other.Z;
        // The dash list is copied so later edits on either renderer do not affect the other.
        _dashes = other._dashes != null ? new(other._dashes) : null;
        DashRepeat = other.DashRepeat;
        // Forces a rebuild even if every setter saw equal values, since _dashes was assigned
        // directly.
        _needsRecomputeQuads = true;
    }

    /// <summary>
    /// Draws the circle with the given <see cref="GraphicsManager"/>.
    /// </summary>
    /// <param name="gfx">The graphics data.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public void Draw(GraphicsManager gfx)
    {
        if (gfx == null)
            throw new ArgumentNullException(nameof(gfx));
        gfx.SetToMaterial(this);
        DrawQuads(gfx);
    }

    /// <summary>
    /// Draws just the quads composing the circle. This is for efficient drawing of multiple circle renders
    /// whose quads exist within the same <see cref="GraphicsList{T}"/>.
    /// </summary>
    /// <param name="gfx"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public void DrawQuads(GraphicsManager gfx)
    {
        if (gfx == null)
            throw new ArgumentNullException(nameof(gfx));
        // Quads are rebuilt lazily, at most once per change.
        if (_needsRecomputeQuads)
            RecomputeQuads(gfx);
        gfx.SetFloat(BuiltinShaderConstantIDs.InnerRadius, InnerRadius);
        gfx.SetFloat(BuiltinShaderConstantIDs.Thickness, Thickness);
        // RecomputeQuads ensures _quads is not null once the dirty flag is cleared.
        gfx.Draw(_quads!);
    }


    #region Dash Pattern API
    /// <summary>
    /// Appends a dash definition to the circle dash / gap pattern.
    /// </summary>
    /// <param name="dashInfo">The dash definition to append.</param>
    public void AddDash(CircleDashInfo dashInfo)
    {
        _dashes ??= new();
        _dashes.Add(dashInfo);
        _needsRecomputeQuads = true;
    }
    /// <summary>
    /// Appends a sequence into the dash pattern definition.
    /// </summary>
    /// <param name="dashInfos">The pattern to appended.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public void AddDashes(IEnumerable<CircleDashInfo> dashInfos)
    {
        if (dashInfos == null)
            throw new ArgumentNullException(nameof(dashInfos));
        _dashes ??= new();
        _dashes.AddRange(dashInfos);
        _needsRecomputeQuads = true;
    }
    /// <summary>
    /// Inserts a dash definition at the given index in the dash pattern definition.
    /// </summary>
    /// <param name="index">The index where the pattern should be inserted.</param>
    /// <param name="dashInfo">The pattern to insert.</param>
    public void InsertDash(int index, CircleDashInfo dashInfo)
    {
        _dashes ??= new();
        _dashes.Insert(index, dashInfo);
        _needsRecomputeQuads = true;
    }
    /// <summary>
    /// Inserts a sequence of dash definitions at the given index in the dash pattern definition.
    /// </summary>
    /// <param name="index">The index at which to insert the dash definition.</param>
    /// <param name="dashInfos">The dash definitions to insert.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public void InsertDashes(int index, IEnumerable<CircleDashInfo> dashInfos)
    {
        if (dashInfos == null)
            throw new ArgumentNullException(nameof(dashInfos));
        _dashes ??= new();
        _dashes.InsertRange(index, dashInfos);
        _needsRecomputeQuads = true;
    }
    /// <summary>
    /// Removes a dash definition at the given index in the dash pattern definition.
    /// </summary>
    /// <param name="index">The index at which to remove the dash definition.</param>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public void RemoveDash(int index)
    {
        if (_dashes == null)
            throw new ArgumentOutOfRangeException(nameof(index));
        _dashes.RemoveAt(index);
        _needsRecomputeQuads = true;
    }
    /// <summary>
    /// Removes a range of dash definitions in the dash pattern definition.
    /// </summary>
    /// <param name="startIndex">The first index to remove at.</param>
    /// <param name="count">The number of indices to remove.</param>
    /// <exception cref="InvalidOperationException"></exception>
    public void RemoveDashes(int startIndex, int count)
    {
        if (_dashes == null)
            throw new InvalidOperationException("No dashes to remove.");
        _dashes.RemoveRange(startIndex, count);
        _needsRecomputeQuads = true;
    }
    #endregion

    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        if (source is not OTGroupNode group)
            throw new DeserializeException("Unable to deserialize a CircleRenderer from non-Group node at path '" + source.PathWithFile + "'.");
        if (group.Contains("Shader"))
        {
            Shader = s.Read<Shader>(group["Shader"]);
            // Only constants declared by the shader that was read are looked up as keys in the
            // group. Without a Shader entry, those keys are ignored.
            foreach (var constant in Shader.Constants)
            {
                if (group.Contains(constant.Name))
                {
                    var value = s.Read(group[constant.Name], constant.SystemType);
                    ShaderConstants ??= new();
                    ShaderConstants.Add(constant.ID, constant.Type, value);
                }
            }
        }
        if (group.Contains("Texture"))
            Texture = s.Read<Texture>(group["Texture"]);
        if (group.Contains("TargetBlendMode"))
            TargetBlendMode = s.Read<TargetBlendMode>(group["TargetBlendMode"]);
        // With no Color key, an empty group gives Color.Zero and any other group gives white.
        if (group.Contains("Color"))
            Color = s.Read<Color>(group["Color"]);
        else
            Color = GetDefaultColor(group);
        // Order of UV sources: an explicit UVRect, then a Source rect in texture pixels, then the
        // texture's own source rect. With no texture the rect is zero.
        if (group.Contains("UVRect"))
            UVRect = s.Read<Rect>(group["UVRect"]);
        else if (Texture != null)
        {
            if (group.Contains("Source"))
                UVRect = Texture.GetUVRect(s.Read<Rect>(group["Source"]));
            else
                UVRect = Texture.SourceUVRect;
        }
        else
            UVRect = Rect.Zero;
        if (group.Contains("VertexColor"))
            VertexColor = s.Read<Color>(group["VertexColor"]);
        if (group.Contains("Thickness"))
            Thickness = s.Read<float>(group["Thickness"]);
        if (group.Contains("InnerRadius"))
            InnerRadius = s.Read<float>(group["InnerRadius"]);
        // OuterRadius is applied after both radius parts are read. It sets Thickness when
        // InnerRadius is given, and InnerRadius otherwise. For example, outer 10 with inner 7
        // gives thickness 3.
        if (group.Contains("OuterRadius"))
        {
            float outerRadius = s.Read<float>(group["OuterRadius"]);
            if (group.Contains("InnerRadius"))
                Thickness = outerRadius - InnerRadius;
            else
                InnerRadius = outerRadius - Thickness;
        }
        if (group.Contains("QuadCount"))
            QuadCount = s.Read<int>(group["QuadCount"]);
        if (group.Contains("Arc"))
            Arc = s.Read<Arc>(group["Arc"]);
        if (group.Contains("Z"))
            Z = s.Read<float>(group["Z"]);
        // Assigned directly, so this does not mark the quads dirty. The dirty flag begins as true
        // for a new instance.
        if (group.Contains("Dashes"))
            _dashes = s.Read<List<CircleDashInfo>>(group["Dashes"]);
        if (group.Contains("DashRepeat"))
            DashRepeat = s.Read<int>(group["DashRepeat"]);
    }

    /// <summary>
    /// A single default dash stands in when no pattern is set, so a plain ring goes through the
    /// same segment path.
    /// </summary>
    private static readonly List<CircleDashInfo> s_defaultDashes = new()
    {
        CircleDashInfo.Default
    };

    /// <summary>
    /// Populates the underlying quads with the geometry represented by this class instance.
    /// </summary>
    [MemberNotNull(nameof(_quads))]
    private void RecomputeQuads(GraphicsManager gfx)
    {
        // QuadCount is only the initial capacity. The list is kept and cleared on later rebuilds.
        _quads ??= new(gfx, QuadCount, PerformanceMode.Dynamic);
        _quads.Clear();
        bool hasCustomDashPattern = (_dashes?.Count > 0);
        var dashes = hasCustomDashPattern ? _dashes! : s_defaultDashes;
        // Dash widths are proportional to their weights. Weights of 1 and 3 split each repeat 25%
        // and 75%.
        float totalSizeWeight = dashes.Sum(d => d.SizeWeight);
        float angle = (float)Arc.NearEdge;
        // The pattern is drawn DashRepeat + 1 times across the arc. For example, 360 degrees with
        // DashRepeat 2 gives 120 degrees per pass.
        float repeatedWidth = (float)Arc.Width / (DashRepeat + 1.0f);
        float quadsPerAngle = QuadCount / (float)Arc.Width;
        // Undashed rings use a unit radius so the geometry stays independent of the radius. Only
        // dashed rings use the real outer radius, for arc-length cap sizes.
        float outerRadius = hasCustomDashPattern ? OuterRadius : 1.0f;
        for (int i = 0; i <= DashRepeat; i++)
        {
            for (int j = 0; j < dashes.Count; j++)
            {
                var dash = dashes[j];
                float sizePercent = dash.SizeWeight / totalSizeWeight;
                float dashWidth = repeatedWidth * sizePercent;
                // Converts the angular width to arc length on the outer edge, so cap lengths are
                // in the same units as thickness.
                float dashLength = dashWidth * outerRadius;
                float beginLength = dash.BeginCapLength + dash.BeginCapLengthPerThickness * Thickness;
                float endLength = dash.EndCapLength + dash.EndCapLengthPerThickness * Thickness;
                // When both caps together are longer than the dash, both shrink by the same ratio.
                // For example, caps of 3 and 3 on a dash of 4 both scale to 2.
                float capLengthOverDash = (beginLength + endLength) / dashLength;
                if (capLengthOverDash > 1.0f)
                {
                    // Cap run a risk of overlapping so scale them down
                    beginLength /= capLengthOverDash;
                    endLength /= capLengthOverDash;
                }
                if (beginLength > 0)
                {
                    AddCapSegments(beginLength, dash.BeginCapURange, ref angle, outerRadius, quadsPerAngle);
                }
                // Whatever length the caps leave becomes the dash body, never negative. Caps that
                // were scaled down leave none.
                float middleLength = Mathx.Max(dashLength - beginLength - endLength, 0.0f);
                if (middleLength > 0)
                {
                    AddCapSegments(middleLength, dash.DashURange, ref angle, outerRadius, quadsPerAngle);
                }
                if (endLength > 0)
                {
                    AddCapSegments(endLength, dash.EndCapURange, ref angle, outerRadius, quadsPerAngle);
                }
            }
        }
        _needsRecomputeQuads = false;
    }

    /// <summary>
    /// Appends quads for a strip of the given arc length and advances angle past it, so the next
    /// strip starts where this one ends.
    /// </summary>
    private void AddCapSegments(float length, Range<float> uRange, ref float angle, float outerRadius, float quadsPerAngle)
    {
        // Maps the dash's 0..1 U range into the sprite's UV rect horizontally. Values outside 0..1
        // extrapolate beyond it.
        uRange = new Range<float>(
            Mathx.UnclampedLerp(UVRect.XRange, uRange.Min),
            Mathx.UnclampedLerp(UVRect.XRange, uRange.Max));
        float dashAngleWidth = length / outerRadius;
        // At least one quad per strip. For example, a width of 0.5 at 10 quads per angle unit
        // gives 5 segments.
        int segmentCount = Mathx.Max((int)Mathx.Round(dashAngleWidth * quadsPerAngle), 1);
        float segmentAngleWidth = dashAngleWidth / segmentCount;
        Quad q = default;
        // First segment
        SetQuadVert(out q.V3, out q.V1, 0, uRange, ref angle, outerRadius);
        for (int i = 0; i < segmentCount; i++)
        {
            angle += segmentAngleWidth;
            SetQuadVert(out q.V4, out q.V2, (i + 1) / (float)segmentCount, uRange, ref angle, outerRadius);
            _quads!.Add(q);
            q.V1 = q.V2;
            q.V3 = q.V4;
        }
    }

    private static Color GetDefaultColor(OTGroupNode group)
    {
        // An empty group deserializes as fully transparent rather than white.
        return group.Count == 0 ? Color.Zero : Color.White;
    }
}
