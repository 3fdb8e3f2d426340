namespace Ixmeno.Graphics;

/// <summary>
/// How the weighted source and destination are combined in target blending. Values fit in the 4
/// bits that <see cref="TargetBlendMode"/> packs each operator into.
/// </summary>
public enum BlendOperator : byte
{
    Add,
    SubtractSourceFromDest,
    SubtractDestFromSource,
    Min,
    Max,
}
