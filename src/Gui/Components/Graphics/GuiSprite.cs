/*
 * Presents a GUI rectangle as a textured, shaded quad in the render tree. Material and vertex
 * settings are stored directly on a single QuadNode, which the sprite exposes as its leaf node.
 * The quad's position is recomputed from the rect provider's screen rect, widened by Bleed and
 * turned by Rotation, whenever any of those three changes. Settings can be copied from another
 * material or sprite, or read from an object-text group node, where missing keys fall back to
 * defaults.
 */
using System.Reflection;
using Ixmeno.Collections;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Gui.Components.Rects;

namespace Ixmeno.Gui.Components.Graphics;

[ReflectiveSerialization(Explicit = true)]
public class GuiSprite : ISprite, IWidgetSprite, IObjectTextContentDeserializable
{
    /// <summary>
    /// Holds every rendered property; the material properties below read and write it directly
    /// rather than keeping their own copies.
    /// </summary>
    readonly QuadNode _quadNode = new();

    public IRectProvider RectProvider { get; }

    [Serialize(Optional = true)]
    public Shader? Shader
    {
        get => _quadNode.Shader;
        set => _quadNode.Shader = value;
    }

    [Serialize(Optional = true)]
    public ShaderConstantCollection? ShaderConstants
    {
        get => _quadNode.ShaderConstants;
        set => _quadNode.ShaderConstants = value;
    }

    [Serialize(Optional = true)]
    public Texture? Texture
    {
        get => _quadNode.Texture;
        set => _quadNode.Texture = value;
    }

    [Serialize(Optional = true)]
    public Color Color
    {
        get => _quadNode.Color;
        set => _quadNode.Color = value;
    }

    [Serialize(Optional = true)]
    public TargetBlendMode TargetBlendMode
    {
        get => _quadNode.TargetBlendMode;
        set => _quadNode.TargetBlendMode = value;
    }

    [Serialize(Optional = true)]
    public Color VertexColor
    {
        // Reports the first vertex's color, which the setter below keeps equal to the other three.
        get => _quadNode.GetQuadRef().V1.Color;
        set
        {
            // The four writes change the node's quad through a reference, and QuadRefModified is
            // then called to report that edit to the node.
            ref Quad quad = ref _quadNode.GetQuadRef();
            quad.V1.Color = value;
            quad.V2.Color = value;
            quad.V3.Color = value;
            quad.V4.Color = value;
            _quadNode.QuadRefModified();
        }
    }

    [Serialize(Optional = true)]
    public Geometry.Rect UVRect
    {
        get
        {
            // V1 and V4 supply opposite corners: with V1 at (0, 0) and V4 at (0.5, 1), the result
            // has edges 0, 0, 0.5 and 1.
            ref Quad quad = ref _quadNode.GetQuadRef();
            var uv1 = quad.V1.TextureUV;
            var uv4 = quad.V4.TextureUV;
            return Geometry.Rect.FromEdges(uv1.X, uv1.Y, uv4.X, uv4.Y);
        }
        set
        {
            ref Quad quad = ref _quadNode.GetQuadRef();
            quad.SetUVs(value);
            _quadNode.QuadRefModified();
        }
    }

    Direction p_rotation;
    [Serialize(Optional = true)]
    public Direction Rotation
    {
        get => p_rotation;
        set
        {
            // The quad is repositioned only on an actual change, so repeated equal assignments do
            // no work.
            if(p_rotation != value)
            {
                p_rotation = value;
                OnScreenRectChanged(null, null);
            }
        }
    }

    Borders p_bleed;
    [Serialize(Optional = true)]
    public Borders Bleed
    {
        get => p_bleed;
        set
        {
            if(p_bleed != value)
            {
                p_bleed = value;
                OnScreenRectChanged(null, null);
            }
        }
    }

    public GuiSprite(IRectProvider rectProvider)
    {
        if(rectProvider == null)
            throw new ArgumentNullException(nameof(rectProvider));
        _quadNode.Name = nameof(GuiSprite);
        RectProvider = rectProvider;
        // The provider keeps this handler, and with it the sprite, referenced from now on; the
        // call that follows places the quad before any change event arrives.
        RectProvider.ScreenRectChanged += OnScreenRectChanged;
        OnScreenRectChanged(null, null);
    }

    public GuiSprite(IRectProvider rectProvider, ISprite sprite): this(rectProvider) => CopyFrom(sprite);

    /// <summary>
    /// Copies only the material part. A null material resets shader, texture, color and blend mode
    /// to their defaults, while existing constants are cleared in place rather than replaced.
    /// </summary>
    public void CopyFrom(IMaterial? material)
    {
        if(material != null)
        {
            Shader = material.Shader;
            // Old constants are dropped first, and a collection is created only when the source
            // has at least one constant to add.
            ShaderConstants?.Clear();
            if(material.ShaderConstants is ShaderConstantCollection collection && collection.Count > 0)
            {
                ShaderConstants ??= collection = new();
                ShaderConstants.AddRange(material.ShaderConstants);
            }
            Texture = material.Texture;
            Color = material.Color;
            TargetBlendMode = material.TargetBlendMode;
        }
        else
        {
            Shader = null;
            ShaderConstants?.Clear();
            Texture = null;
            Color = Color.White;
            TargetBlendMode = TargetBlendMode.AlphaBlend;
        }
    }

    /// <summary>
    /// Applies the material part first, then the vertex color and UV rect. A null sprite sets both
    /// to zero, unlike the white vertex default used on deserialization.
    /// </summary>
    public void CopyFrom(ISprite? sprite)
    {
        CopyFrom((IMaterial?)sprite);
        if(sprite != null)
        {
            VertexColor = sprite.VertexColor;
            UVRect = sprite.UVRect;
        }
        else
        {
            VertexColor = Color.Zero;
            UVRect = Geometry.Rect.Zero;
        }
    }

    /// <summary>
    /// Extends the sprite copy with Rotation and Bleed, whose setters reposition the quad only if
    /// the values differ.
    /// </summary>
    public void CopySettingsFrom(GuiSprite other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        CopyFrom((ISprite)other);
        Rotation = other.Rotation;
        Bleed = other.Bleed;
    }

    /// <summary>
    /// Rebuilds the sprite from a group node, and each missing key resets its property to a
    /// default. The exception is Shader: if it is absent, the current shader and constants stay as
    /// they were.
    /// </summary>
    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, Ixmeno.ObjectText.IOTNode source, ProgressTracker? pt, MemberInfo? member)
    {
        if(source is not Ixmeno.ObjectText.OTGroupNode groupNode)
            throw new DeserializeException($"Unable to read Material from non-Group node at path '{source.PathWithFile}'.");
        // Shader and Texture each take one unit of this 2.1-unit sub-operation and pass the
        // tracker on to their own reads.
        using(pt?.BeginSubOperation(2.1f))
        {
            using(pt?.BeginSubOperation(1, "Shader"))
            {
                if(groupNode.Contains("Shader"))
                {
                    Shader = s.Read<Shader>(groupNode["Shader"], ReadFlags.None, pt);
                    // Only constants that the loaded shader declares are read; other keys in the
                    // group with those names are ignored. A null shader is written as an empty
                    // entry and declares none.
                    foreach(var shaderConstant in Shader?.Constants ?? [])
                    {
                        if(groupNode.Contains(shaderConstant.Name))
                        {
                            var value = s.Read(groupNode[shaderConstant.Name]!, shaderConstant.SystemType, ReadFlags.None);
                            ShaderConstants ??= new();
                            ShaderConstants[shaderConstant.ID, shaderConstant.Type] = value;
                        }
                    }
                }
            }
            using(pt?.BeginSubOperation(1, "Texture"))
            {
                if(groupNode.Contains("Texture"))
                    Texture = s.Read<Texture>(groupNode["Texture"], ReadFlags.None, pt);
                else
                    Texture = null;
            }
            if(groupNode.Contains("TargetBlendMode"))
                TargetBlendMode = s.Read<TargetBlendMode>(groupNode["TargetBlendMode"], ReadFlags.None);
            else
                TargetBlendMode = TargetBlendMode.AlphaBlend;
            if(groupNode.Contains("Color"))
                Color = s.Read<Color>(groupNode["Color"], ReadFlags.None);
            else
                Color = Material.GetDefaultColor(groupNode);
        }
        // UV precedence is an explicit UVRect, then a Source pixel rect converted by the texture,
        // then the texture's own SourceUVRect, and finally a zero rect. Both texture cases rely on
        // Texture having been read above.
        if(groupNode.Contains("UVRect"))
            UVRect = s.Read<Geometry.Rect>(groupNode["UVRect"], ReadFlags.None);
        else if(Texture != null)
        {
            if(groupNode.Contains("Source"))
            {
                var pixelRect = s.Read<Geometry.Rect>(groupNode["Source"], ReadFlags.None);
                UVRect = Texture.GetUVRect(pixelRect);
            }
            else
                UVRect = Texture.SourceUVRect;
        }
        else
            UVRect = Geometry.Rect.Zero;
        if(groupNode.Contains("VertexColor"))
            VertexColor = s.Read<Color>(groupNode["VertexColor"], ReadFlags.None);
        else
            VertexColor = Color.White;
        if(groupNode.Contains("Bleed"))
            Bleed = s.Read<Borders>(groupNode["Bleed"], ReadFlags.None);
        else
            Bleed = Borders.Zero;
    }

    /// <summary>
    /// Ignores its arguments, so the constructor and setters call it with nulls. The quad covers
    /// the screen rect extended by Bleed and is turned by Rotation.
    /// </summary>
    void OnScreenRectChanged(object? sender, RectEventArgs? rectEventArgs)
    {
        ref Quad quad = ref _quadNode.GetQuadRef();
        var rect = Bleed.ExtendRect(RectProvider.ScreenRect);
        quad.SetPosition(rect, (float)Rotation);
        _quadNode.QuadRefModified();
    }

    /// <summary>
    /// Size is the unextended screen rect, so Bleed does not count toward it.
    /// </summary>
    Vector2 ISprite.Size => RectProvider.ScreenRect.Size;

    public IRenderTreeLeafNode LeafNode => _quadNode;
}
