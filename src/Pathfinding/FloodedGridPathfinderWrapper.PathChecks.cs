using Ixmeno.Geometry;

namespace Ixmeno.Pathfinding;
public partial class FloodedGridPathfinderWrapper
{
	/// <summary>
	/// True when a path from a to b can exist: the cells are the same, or both lie in the flood
	/// grid and hold the same non-zero region label. Label 0 marks a cell in no region.
	/// </summary>
	public bool CheckPathExists(IntVector2 a, IntVector2 b)
	{
		if (a == b)
		{
			return true;
		}
		if (!IsInside(a) || !IsInside(b))
		{
			return false;
		}
		ushort label = _flood[a.X, a.Y];
		return label != 0 && label == _flood[b.X, b.Y];
	}

	private bool IsInside(IntVector2 p)
	{
		return p.X >= 0 && p.Y >= 0 && p.X < _flood.Width && p.Y < _flood.Height;
	}
}
