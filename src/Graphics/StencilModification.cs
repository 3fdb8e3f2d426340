namespace Ixmeno.Graphics;

/// <summary>
/// What happens to the stencil value of a pixel that passes. Values fit in the 4 bits
/// <see cref="StencilBufferMode"/> packs it into.
/// </summary>
public enum StencilModification : byte
{
    None,
    ReplaceWithReference,
    Zero,
    Increment,
    Decrement,
    Invert,
}
