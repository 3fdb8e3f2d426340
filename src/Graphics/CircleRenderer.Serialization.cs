using Ixmeno.Geometry;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using System.Reflection;

namespace Ixmeno.Graphics;

public partial class CircleRenderer
{
    /// <summary>
    /// Makes the inner and outer vertex of one edge of the strip at the given angle. Both lie on the
    /// direction of the angle at outerRadius (1 for plain rings); the circle shader moves them out
    /// to _innerRadius and _innerRadius + _thickness, which is why a radius change needs no new
    /// quads. Like a Quad's bottom pair, the inner vertex takes the bottom of the UV rect and the
    /// outer one its top; U runs across uRange as t goes from 0 to 1.
    /// </summary>
    private void SetQuadVert(out Vertex inner, out Vertex outer, float t, Range<float> uRange, ref float angle, float outerRadius)
    {
        float u = uRange.Min + ((uRange.Max - uRange.Min) * t);
        var location = new Vector3(MathF.Cos(angle) * outerRadius, MathF.Sin(angle) * outerRadius, Z);
        inner = new Vertex(location, InnerVertexColor, new Vector2(u, UVRect.Bottom));
        outer = new Vertex(location, OuterVertexColor, new Vector2(u, UVRect.Top));
    }

    /// <summary>
    /// Writes the fields that differ from what a missing field reads as on a new renderer, and
    /// overwrites fields the group already has. Color is always written, since a missing one
    /// depends on the rest of the group. VertexColor is written only while the inner and outer
    /// colours agree.
    /// </summary>
    void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode dest, ProgressTracker? progressTracker, MemberInfo? member)
    {
        var group = dest as OTGroupNode ?? OTGroupNode.Replace(dest);

        if (Shader != DefaultCircleShader || group.Contains("Shader"))
            s.WriteToPath(group, "Shader", Shader, typeof(Shader));
        if (Shader is not null && ShaderConstants is not null)
        {
            // Only constants the shader declares are read back, so only those are written.
            foreach (var constant in ShaderConstants)
                if (Shader.TryGetConstant(constant.Key.constantID, constant.Key.constantType, out ShaderConstant sc))
                    s.WriteToPath(group, sc.Name, constant.Value, sc.SystemType);
        }
        if (Texture is not null || group.Contains("Texture"))
            s.WriteToPath(group, "Texture", Texture, typeof(Texture));
        if (TargetBlendMode != TargetBlendMode.AlphaBlend || group.Contains("TargetBlendMode"))
            s.WriteToPath(group, "TargetBlendMode", TargetBlendMode);
        s.WriteToPath(group, "Color", Color);
        Rect defaultUVRect = Texture?.SourceUVRect ?? Rect.Zero;
        if (!UVRect.Equals(defaultUVRect) || group.Contains("UVRect"))
            s.WriteToPath(group, "UVRect", UVRect);
        if (InnerVertexColor.Equals(OuterVertexColor) && (!InnerVertexColor.Equals(Color.White) || group.Contains("VertexColor")))
            s.WriteToPath(group, "VertexColor", InnerVertexColor);
        if (Thickness != 0 || group.Contains("Thickness"))
            s.WriteToPath(group, "Thickness", Thickness);
        if (InnerRadius != 0 || group.Contains("InnerRadius"))
            s.WriteToPath(group, "InnerRadius", InnerRadius);
        if (QuadCount != 32 || group.Contains("QuadCount"))
            s.WriteToPath(group, "QuadCount", QuadCount);
        if (!Arc.Equals(Arc.ThreeSixty) || group.Contains("Arc"))
            s.WriteToPath(group, "Arc", Arc);
        if (Z != 0 || group.Contains("Z"))
            s.WriteToPath(group, "Z", Z);
        if (_dashes?.Count > 0 || group.Contains("Dashes"))
            s.WriteToPath(group, "Dashes", _dashes ?? new List<CircleDashInfo>());
        if (DashRepeat != 0 || group.Contains("DashRepeat"))
            s.WriteToPath(group, "DashRepeat", DashRepeat);
    }
}
