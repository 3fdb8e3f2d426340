using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// A pool of render targets of App.Graphics, kept by size, depth-stencil and mip count, so
/// per-frame off-screen drawing does not create a target every frame.
/// </summary>
public static class RenderTargetCache
{
    private static readonly Dictionary<(IntVector2 size, bool depthStencil, int mipLevels), Stack<RenderTarget>> s_free = new();

    /// <summary>
    /// Takes a free target of the kind from the pool, or creates one. A mipLevels of 0 is the full
    /// chain. Give it back with <see cref="Release"/>.
    /// </summary>
    public static RenderTarget Alloc(IntVector2 size, bool depthStencil, int mipLevels, TextureSampleMode sampleMode, TextureUVMode uvMode)
    {
        if (mipLevels == 0)
            mipLevels = TextureData.CalculateMaxMipmapLevels(size);

        RenderTarget? target = null;
        lock (s_free)
        {
            if (s_free.TryGetValue((size, depthStencil, mipLevels), out var stack) && stack.Count > 0)
                target = stack.Pop();
        }
        target ??= App.Graphics.CreateRenderTarget(size, depthStencil, mipLevels);
        target.SampleMode = sampleMode;
        target.UVMode = uvMode;
        return target;
    }

    /// <summary>
    /// Returns a target from <see cref="Alloc"/> to the pool.
    /// </summary>
    public static void Release(RenderTarget target)
    {
        ArgumentNullException.ThrowIfNull(target);

        var key = (target.ActualSize, target.HasDepthStencil, target.MipLevels);
        lock (s_free)
        {
            if (!s_free.TryGetValue(key, out var stack))
                s_free.Add(key, stack = new Stack<RenderTarget>());
            stack.Push(target);
        }
    }
}
