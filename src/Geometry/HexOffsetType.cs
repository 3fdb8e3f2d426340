namespace Ixmeno.Geometry;

/// <summary>
/// Which rows (or columns) of an offset hex grid are shoved by half a cell: the odd ones or the
/// even ones.
/// </summary>
public enum HexOffsetType
{
    Odd,
    Even,
}
