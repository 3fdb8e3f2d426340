using Ixmeno.Geometry;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.ObjectText;
using System.Reflection;

namespace Ixmeno.Graphics;

public partial class Sprite
{
    /// <summary>
    /// The size a sprite has when none is given: the texels its UV rect covers, or zero without a
    /// texture. For example, UVs (0, 0, 0.5, 0.25) on a 128x64 texture give 64x16.
    /// </summary>
    private static Vector2 GetDefaultSize(Texture? texture, Rect uvRect)
    {
        if (texture is null)
            return Vector2.Zero;
        return new Vector2(texture.ActualSize.X * uvRect.Width, texture.ActualSize.Y * uvRect.Height);
    }

    /// <summary>
    /// Writes the material, then UVRect, Size and VertexColor where they differ from what
    /// <see cref="ReadContentFrom"/> gives for a missing field, or where the group already has them.
    /// </summary>
    protected override void WriteTo(ObjectTextSerializer s, IOTNode dest, MemberInfo? member, ProgressTracker? pt)
    {
        var group = dest as OTGroupNode ?? OTGroupNode.Replace(dest);
        base.WriteTo(s, group, member, pt);
        Rect defaultUVRect = Texture?.SourceUVRect ?? Quad.DefaultUVRect;
        if (!UVRect.Equals(defaultUVRect) || group.Contains("UVRect"))
            s.WriteToPath(group, "UVRect", UVRect);
        if (!Size.Equals(GetDefaultSize(Texture, UVRect)) || group.Contains("Size"))
            s.WriteToPath(group, "Size", Size);
        if (!VertexColor.Equals(Color.White) || group.Contains("VertexColor"))
            s.WriteToPath(group, "VertexColor", VertexColor);
    }
}
