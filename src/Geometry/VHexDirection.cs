namespace Ixmeno.Geometry;

/// <summary>
/// The six neighbour directions of a <see cref="VHex"/>, as flags so several can be asked for at
/// once.
/// </summary>
[Flags]
public enum VHexDirection
{
    SE = 1,
    S = 2,
    SW = 4,
    NW = 8,
    N = 16,
    NE = 32,
    All = SE | S | SW | NW | N | NE,
}
