using System;

namespace Ixmeno.Pathfinding;

/// <summary>
/// The neighbours of a grid cell that can be entered from it; 0 means none.
/// </summary>
[Flags]
public enum AdjacencyFlags : byte
{
	Left = 1 << 0,
	Right = 1 << 1,
	Top = 1 << 2,
	Bottom = 1 << 3,
	TopLeft = 1 << 4,
	TopRight = 1 << 5,
	BottomLeft = 1 << 6,
	BottomRight = 1 << 7,
}
