using System.Diagnostics.CodeAnalysis;
using Ixmeno.IO;

namespace Ixmeno.Graphics;

/// <summary>
/// A GPU program made of a vertex and a pixel entry point, and the constants it reads.
/// </summary>
public abstract class Shader
{
    /// <summary>
    /// Gets the parameters the shader was created with.
    /// </summary>
    public CreationParameters CreateParams { get; }

    /// <summary>
    /// Gets the constants the shader declares.
    /// </summary>
    public abstract IReadOnlyList<ShaderConstant> Constants { get; }

    /// <summary>
    /// Gets or sets a name that can appear in logs.
    /// </summary>
    public abstract string DebugName { get; set; }

    protected Shader(CreationParameters createParams)
    {
        CreateParams = createParams ?? throw new ArgumentNullException(nameof(createParams));
    }

    /// <summary>
    /// Gets the declared constant with this ID and type; throws KeyNotFoundException if there is none.
    /// </summary>
    public abstract ShaderConstant GetConstant(ShaderConstantID id, ShaderConstantType type);

    /// <summary>
    /// Gets the declared constant with this ID and type, if there is one.
    /// </summary>
    public abstract bool TryGetConstant(ShaderConstantID id, ShaderConstantType type, [MaybeNullWhen(false)] out ShaderConstant sc);

    /// <summary>
    /// Tells whether the shader declares a constant with this ID and type.
    /// </summary>
    public abstract bool DefinesConstant(ShaderConstantID id, ShaderConstantType type);

    /// <summary>
    /// Gets the GraphicsManager that created this shader.
    /// </summary>
    protected abstract GraphicsManager GetGraphicsManager();

    /// <summary>
    /// Parameters used to create a <see cref="Shader"/>.
    /// </summary>
    public class CreationParameters
    {
        /// <summary>
        /// Gets the file the shader was loaded from, or null if it was created from memory.
        /// </summary>
        public AbsolutePath FilePath { get; }

        /// <summary>
        /// Gets the name of the vertex shader function.
        /// </summary>
        public string VertexEntryPoint { get; }

        /// <summary>
        /// Gets the name of the pixel shader function.
        /// </summary>
        public string PixelEntryPoint { get; }

        public CreationParameters(AbsolutePath filePath, string vertexEntryPoint, string pixelEntryPoint)
        {
            FilePath = filePath;
            VertexEntryPoint = vertexEntryPoint;
            PixelEntryPoint = pixelEntryPoint;
        }
    }
}
