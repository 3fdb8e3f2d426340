using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using System.Reflection;

namespace Ixmeno.Graphics;

/// <summary>
/// A settable <see cref="IMaterial"/>. In object text it is a group of the optional fields Shader
/// (followed by values for constants the shader declares, by name), Texture, TargetBlendMode and
/// Color.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public class Material : IMaterial, IObjectTextSerializable, IObjectTextContentDeserializable
{
    /// <inheritdoc />
    [Serialize(Optional = true)]
    [PortableHash]
    public Shader? Shader { get; set; }

    /// <inheritdoc />
    [Serialize(Optional = true)]
    [PortableHash]
    public ShaderConstantCollection? ShaderConstants { get; set; }

    /// <inheritdoc />
    [Serialize(Optional = true)]
    [PortableHash]
    public Texture? Texture { get; set; }

    /// <inheritdoc />
    [Serialize(Optional = true)]
    [PortableHash]
    public Color Color { get; set; } = Color.White;

    /// <inheritdoc />
    [Serialize(Optional = true)]
    [PortableHash]
    public TargetBlendMode TargetBlendMode { get; set; } = TargetBlendMode.AlphaBlend;

    public Material() { }

    public Material(Texture? texture)
    {
        Texture = texture;
    }

    public Material(Shader? shader, ShaderConstantCollection? shaderConstants)
    {
        Shader = shader;
        ShaderConstants = shaderConstants;
    }

    public Material(Shader? shader, Texture? texture, ShaderConstantCollection? shaderConstants)
    {
        Shader = shader;
        Texture = texture;
        ShaderConstants = shaderConstants;
    }

    /// <summary>
    /// Copies the material's values; its constants are copied into a new collection.
    /// </summary>
    public Material(IMaterial material)
    {
        ArgumentNullException.ThrowIfNull(material);

        Shader = material.Shader;
        if (material.ShaderConstants is not null)
            ShaderConstants = new ShaderConstantCollection(material.ShaderConstants);
        Texture = material.Texture;
        Color = material.Color;
        TargetBlendMode = material.TargetBlendMode;
    }

    /// <summary>
    /// The colour of a group with no Color field: transparent for an empty group, else white.
    /// </summary>
    public static Color GetDefaultColor(OTGroupNode group)
    {
        return group.Count == 0 ? Color.Zero : Color.White;
    }

    void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode dest, ProgressTracker? progressTracker, MemberInfo? member)
    {
        WriteTo(s, dest, member, progressTracker);
    }

    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        ReadContentFrom(s, source, member, progressTracker);
    }

    /// <summary>
    /// Writes the fields that differ from what a missing field reads as, and overwrites fields the
    /// group already has. Color is always written, since a missing one depends on the rest.
    /// </summary>
    protected virtual void WriteTo(ObjectTextSerializer s, IOTNode dest, MemberInfo? member, ProgressTracker? pt)
    {
        var group = dest as OTGroupNode ?? OTGroupNode.Replace(dest);

        if (Shader is not null || group.Contains("Shader"))
            s.WriteToPath(group, "Shader", Shader, typeof(Shader), WriteFlags.None, pt);
        if (Shader is not null && ShaderConstants is not null)
        {
            // Only constants the shader declares can be read back, so only those are written.
            foreach (var constant in ShaderConstants)
                if (Shader.TryGetConstant(constant.Key.constantID, constant.Key.constantType, out ShaderConstant sc))
                    s.WriteToPath(group, sc.Name, constant.Value, sc.SystemType, WriteFlags.None, pt);
        }
        if (Texture is not null || group.Contains("Texture"))
            s.WriteToPath(group, "Texture", Texture, typeof(Texture), WriteFlags.None, pt);
        if (TargetBlendMode != TargetBlendMode.AlphaBlend || group.Contains("TargetBlendMode"))
            s.WriteToPath(group, "TargetBlendMode", TargetBlendMode);
        s.WriteToPath(group, "Color", Color);
    }

    /// <summary>
    /// Reads the group; missing fields give no shader, no texture, alpha blending and
    /// <see cref="GetDefaultColor"/>.
    /// </summary>
    protected virtual void ReadContentFrom(ObjectTextSerializer s, IOTNode source, MemberInfo? member, ProgressTracker? pt)
    {
        if (source is not OTGroupNode group)
            throw new DeserializeException($"Unable to read {nameof(Material)} from non-Group node at path '{source.PathWithFile}'.");

        if (group.Contains("Shader"))
        {
            Shader = s.Read<Shader>(group["Shader"], ReadFlags.None, pt);
            // Only constants that the loaded shader declares are read.
            foreach (var constant in Shader.Constants)
            {
                if (group.Contains(constant.Name))
                {
                    var value = s.Read(group[constant.Name], constant.SystemType, ReadFlags.None, pt);
                    ShaderConstants ??= new ShaderConstantCollection();
                    ShaderConstants[constant.ID, constant.Type] = value;
                }
            }
        }
        else
            Shader = null;

        Texture = group.Contains("Texture") ? s.Read<Texture>(group["Texture"], ReadFlags.None, pt) : null;
        TargetBlendMode = group.Contains("TargetBlendMode") ? s.Read<TargetBlendMode>(group["TargetBlendMode"]) : TargetBlendMode.AlphaBlend;
        Color = group.Contains("Color") ? s.Read<Color>(group["Color"]) : GetDefaultColor(group);
    }
}
