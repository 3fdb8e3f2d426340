namespace Ixmeno.Graphics;

/// <summary>
/// A factor that a colour takes part in target blending with. Values fit in the 4 bits that
/// <see cref="TargetBlendMode"/> packs each factor into.
/// </summary>
public enum BlendFactor : byte
{
    Zero,
    One,
    SourceColor,
    InverseSourceColor,
    SourceAlpha,
    InverseSourceAlpha,
    DestColor,
    InverseDestColor,
    DestAlpha,
    InverseDestAlpha,
}
