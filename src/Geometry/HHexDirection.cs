namespace Ixmeno.Geometry;

/// <summary>
/// The six neighbour directions of an <see cref="HHex"/>, as flags so several can be asked for at
/// once.
/// </summary>
[Flags]
public enum HHexDirection
{
    E = 1,
    NE = 2,
    NW = 4,
    W = 8,
    SW = 16,
    SE = 32,
    All = E | NE | NW | W | SW | SE,
}
