/*
 * Builds a sprite: a material plus a vertex color, a drawn size and a UV rectangle. Texture-based
 * constructors fill in the size and UV rectangle from the texture's source area, and use zero size
 * and the default quad UV rectangle when there is no texture. The text reader fills in each
 * missing field with a default, so a group node naming only a texture still gives a complete
 * sprite.
 */
using Ixmeno.Geometry;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Reflection;

namespace Ixmeno.Graphics;

[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public partial class Sprite: Material, ISprite
{
    /// <inheritdoc />
    [Serialize(Optional = true)]
    [PortableHash]
    public Color VertexColor { get; set; }

    /// <inheritdoc />
    [Serialize(Optional = true)]
    [PortableHash]
    public Vector2 Size { get; set; }

    /// <inheritdoc />
    [Serialize(Optional = true)]
    [PortableHash]
    public Rect UVRect { get; set; }
    public Sprite()
    { }
    
    public Sprite(Texture? texture, Color vertexColor, Vector2 size, Rect uvRect)
        : base(texture)
    {
        VertexColor = vertexColor;
        Size = size;
        UVRect = uvRect;
    }

    /// <summary>
    /// The base constructor has already stored the texture, so Texture can be read here to get the
    /// defaults.
    /// </summary>
    public Sprite(Texture? texture): base(texture)
    {
        VertexColor = Color.White;
        if (Texture is not null)
        {
            // SourceSize is converted explicitly to Vector2, so the sprite starts at the texture
            // source's own size.
            Size = (Vector2)Texture.SourceSize;
            UVRect = Texture.SourceUVRect;
        }
        else
        {
            Size = Vector2.Zero;
            UVRect = Quad.DefaultUVRect;
        }
    }

    public Sprite(Shader? shader, Color vertexColor, Vector2 size, Rect uvRect,
        ShaderConstantCollection? shaderConstants = null) :
        base(shader, shaderConstants)
    {
        VertexColor = vertexColor;
        Size = size;
        UVRect = uvRect;
    }
    
    public Sprite(Shader? shader, Texture? texture, Color vertexColor, Vector2 size, Rect uvRect,
        ShaderConstantCollection? shaderConstants = null) :
        base(shader, texture, shaderConstants)
    {
        VertexColor = vertexColor;
        Size = size;
        UVRect = uvRect;
    }

    public Sprite(Shader? shader, Texture? texture, ShaderConstantCollection? shaderConstants = null) :
        base(shader, texture, shaderConstants)
    {
        VertexColor = Color.White;
        if (Texture is not null)
        {
            Size = (Vector2)Texture.SourceSize;
            UVRect = Texture.SourceUVRect;
        }
        else
        {
            Size = Vector2.Zero;
            UVRect = Quad.DefaultUVRect;
        }
    }
    
    public Sprite(IMaterial material, Color vertexColor, Vector2 size, Rect uvRect)
        : base(material)
    {
        VertexColor = vertexColor;
        Size = size;
        UVRect = uvRect;
    }

    /// <summary>
    /// Any texture comes from the copied material, so the size and UV defaults follow that
    /// material's texture.
    /// </summary>
    public Sprite(IMaterial material): base(material)
    {
        VertexColor = Color.White;
        if (Texture is not null)
        {
            Size = (Vector2)Texture.SourceSize;
            UVRect = Texture.SourceUVRect;
        }
        else
        {
            Size = Vector2.Zero;
            UVRect = Quad.DefaultUVRect;
        }
    }

    /// <summary>
    /// VertexColor, Size and UVRect are read from the ISprite itself; the base constructor copies
    /// the material parts.
    /// </summary>
    public Sprite(ISprite sprite) : base(sprite)
    {
        ArgumentNullException.ThrowIfNull(sprite);

        VertexColor = sprite.VertexColor;
        Size = sprite.Size;
        UVRect = sprite.UVRect;
    }

    protected override void ReadContentFrom(ObjectTextSerializer s, IOTNode source, MemberInfo? member,
        ProgressTracker? pt)
    {
        // The base reads the material parts first, which sets Texture; the UVRect and Size
        // fallbacks below rely on it.
        base.ReadContentFrom(s, source, member, pt);

        // Sprite fields can only come from a group node, so a field node throws after the base
        // content has been read.
        if (source is not OTGroupNode group)
        {
            throw new DeserializeException($"Unable to deserialize a {nameof(Sprite)} from non-Group " +
                                           $"node at path '{source.PathWithFile}'.");
        }

        // UVRect is settled before Size because the default size depends on the chosen UV
        // rectangle. Precedence: an explicit UVRect, then a Source rectangle converted by the
        // texture, then the texture's source UV rectangle, and with no texture the default quad UV
        // rectangle.
        if (group.Contains("UVRect"))
        {
            UVRect = s.Read<Rect>(group["UVRect"]);
        }
        else if (Texture is not null)
        {
            if (group.Contains("Source"))
            {
                // Source is a rectangle that Texture.GetUVRect converts; it is used only when
                // there is a texture and no UVRect.
                UVRect = Texture.GetUVRect(s.Read<Rect>(group["Source"]));
            }
            else
            {
                UVRect = Texture.SourceUVRect;
            }
        }
        else
        {
            UVRect = Quad.DefaultUVRect;
        }

        if (group.Contains("Size"))
        {
            Size = s.Read<Vector2>(group["Size"]);
        }
        else
        {
            // An omitted Size is derived from the texture and the UV rectangle just chosen, which
            // may be null and the default quad rectangle.
            Size = GetDefaultSize(Texture, UVRect);
        }

        if (group.Contains("VertexColor"))
        {
            VertexColor = s.Read<Color>(group["VertexColor"]);
        }
        else
        {
            // An omitted VertexColor is reset to white and does not keep any earlier value.
            VertexColor = Color.White;
        }
    }
}
