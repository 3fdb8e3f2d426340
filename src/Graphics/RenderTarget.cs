using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// A texture that can be drawn into, with an optional depth-stencil buffer.
/// </summary>
public abstract class RenderTarget : Texture
{
    /// <summary>
    /// A render target is not backed by a file, is always dynamic, and its source size is its size.
    /// </summary>
    protected RenderTarget(IntVector2 size)
        : base(new CreationParameters(null, IntColor.Zero, false, false, CompressionFormat.None), PerformanceMode.Dynamic, size)
    {
    }

    /// <summary>
    /// Gets whether the target has its own depth-stencil buffer.
    /// </summary>
    public abstract bool HasDepthStencil { get; }

    /// <summary>
    /// Reads or writes one texel through <see cref="Texture.GetUnsafeTempPointer"/>.
    /// </summary>
    public override unsafe IntColor this[int x, int y, int mipLevel = 0]
    {
        get
        {
            IntVector2 size = GetMipLevelSize(mipLevel);
            if ((uint)x >= (uint)size.X || (uint)y >= (uint)size.Y)
                throw new ArgumentOutOfRangeException(x < 0 || x >= size.X ? nameof(x) : nameof(y));
            byte* ptr = (byte*)GetUnsafeTempPointer(mipLevel, out int strideBytes, true);
            return *(IntColor*)(ptr + ((long)y * strideBytes) + (x * sizeof(IntColor)));
        }
        set
        {
            IntVector2 size = GetMipLevelSize(mipLevel);
            if ((uint)x >= (uint)size.X || (uint)y >= (uint)size.Y)
                throw new ArgumentOutOfRangeException(x < 0 || x >= size.X ? nameof(x) : nameof(y));
            byte* ptr = (byte*)GetUnsafeTempPointer(mipLevel, out int strideBytes, false);
            *(IntColor*)(ptr + ((long)y * strideBytes) + (x * sizeof(IntColor))) = value;
        }
    }

    /// <summary>
    /// Creates a new target of the same size, depth-stencil and mip count through the same
    /// GraphicsManager and copies this target's contents into it. Render targets are always
    /// dynamic, so perfMode is not used.
    /// </summary>
    public override Texture Clone(PerformanceMode perfMode)
    {
        RenderTarget clone = GetGraphicsManager().CreateRenderTarget(ActualSize, HasDepthStencil, MipLevels);
        clone.SampleMode = SampleMode;
        clone.UMode = UMode;
        clone.VMode = VMode;
        CopyTo(clone, new IntRect(IntVector2.Zero, ActualSize), IntVector2.Zero, true, HasDepthStencil);
        return clone;
    }

    /// <summary>
    /// Rebuilds the lower mip levels from the top one.
    /// </summary>
    public abstract void GenerateMipLevels();

    /// <summary>
    /// Makes this target use another target's depth-stencil buffer.
    /// </summary>
    public abstract void LinkDepthStencilTo(RenderTarget target);

    /// <summary>
    /// Makes this target use the back buffer's depth-stencil buffer.
    /// </summary>
    public abstract void LinkDepthStencilToBackBuffer();

    /// <summary>
    /// Copies a rectangle of this target into another target.
    /// </summary>
    public abstract void CopyTo(RenderTarget target, IntRect sourceRect, IntVector2 destLoc, bool copyRgba = true, bool copyDepthStencil = false);
}
