/*
 * Wraps another grid pathfinder, holding a flood grid of ushort values next to it. Shortest-path
 * queries first ask CheckPathExists and return infinity without searching when it fails; listing
 * queries pass straight through.
 */
using Ixmeno.Geometry;
using Ixmeno.Performance;
using Ixmeno.Pooling;
using System;
using System.Collections.Generic;

namespace Ixmeno.Pathfinding;
public partial class FloodedGridPathfinderWrapper : IPathfinder<IntVector2>
{
	public bool DidReachMaxIterations { get; private set; }
	private readonly IPathfinder<IntVector2> _pathfinder;
	private readonly Fast2DArray<ushort> _flood;
	public FloodedGridPathfinderWrapper(Fast2DArray<ushort> floodGrid, IPathfinder<IntVector2> pathfinder)
	{
		_flood = floodGrid;
		_pathfinder = pathfinder;
	}
	public float FindShortestPath(IntVector2 start, IntVector2 end, ICollection<IntVector2>? path, int maxIterations = int.MaxValue)
	{
		DidReachMaxIterations = false;
		// A rejected pair costs nothing and leaves DidReachMaxIterations false.
		if (!CheckPathExists(start, end))
		{
			return float.PositiveInfinity;
		}
		float cost = _pathfinder.FindShortestPath(start, end, path, maxIterations);
		DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
		return cost;
	}
	IEnumerable<(IntVector2 node, float cost)> IPathfinder<IntVector2>.FindAllShortestPaths(IntVector2 start, Predicate<IntVector2>? filter, int maxIterations)
	{
		DidReachMaxIterations = false;
		// The inner pathfinder's flag is copied only after the enumeration runs to its end;
		// stopping early leaves it false.
		foreach (var pair in _pathfinder.FindAllShortestPaths(start, filter, maxIterations))
		{
			yield return pair;
		}
		DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
	}
	IEnumerable<(IntVector2 node, float cost)> IPathfinder<IntVector2>.FindAllShortestPaths(IntVector2 start, IntVector2 optimizeTowards, Predicate<IntVector2>? filter, int maxIterations)
	{
		DidReachMaxIterations = false;
		foreach (var pair in _pathfinder.FindAllShortestPaths(start, optimizeTowards, filter, maxIterations))
		{
			yield return pair;
		}
		DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
	}
}
