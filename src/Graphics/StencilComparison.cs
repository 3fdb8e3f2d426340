namespace Ixmeno.Graphics;

/// <summary>
/// The test of (reference &amp; test mask) against (stencil &amp; test mask) that decides whether a
/// pixel passes. Values fit in the 4 bits <see cref="StencilBufferMode"/> packs it into.
/// </summary>
public enum StencilComparison : byte
{
    AlwaysPass,
    NeverPass,
    Equal,
    NotEqual,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual,
}
