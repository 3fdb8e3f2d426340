using System;
using System.Collections.Generic;

namespace Ixmeno.Pathfinding;

/// <summary>
/// Finds least-cost paths between nodes of a graph.
/// </summary>
public interface IPathfinder<TNode>
{
	/// <summary>
	/// True when the last search stopped at its iteration limit with nodes still left to visit.
	/// </summary>
	bool DidReachMaxIterations { get; }

	/// <summary>
	/// Returns the cost of the cheapest path from start to end, or positive infinity when there is
	/// none, and adds the path's nodes to <paramref name="path"/> when one is given.
	/// </summary>
	float FindShortestPath(TNode start, TNode end, ICollection<TNode>? path, int maxIterations = int.MaxValue);

	/// <summary>
	/// Yields every node reachable from start with the cost of its cheapest path, cheapest first.
	/// </summary>
	IEnumerable<(TNode node, float cost)> FindAllShortestPaths(TNode start, Predicate<TNode>? filter = null, int maxIterations = int.MaxValue);

	/// <summary>
	/// As the other overload, but the search is steered towards optimizeTowards.
	/// </summary>
	IEnumerable<(TNode node, float cost)> FindAllShortestPaths(TNode start, TNode optimizeTowards, Predicate<TNode>? filter = null, int maxIterations = int.MaxValue);
}
