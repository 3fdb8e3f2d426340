using System.Collections.Generic;

namespace Ixmeno.Pathfinding;

/// <summary>
/// Describes a graph to a pathfinder: the neighbours of each node, the exact cost of a step and a
/// heuristic estimate of the cost between any two nodes.
/// </summary>
public interface INodeProvider<TNode>
{
	IEnumerable<TNode> GetAdjacentNodes(TNode node);

	float GetDistanceBetween(TNode node1, TNode node2);

	/// <summary>
	/// Should not exceed the true cost, or A* may return a path that is not the cheapest.
	/// </summary>
	float EstimateDistanceBetween(TNode node1, TNode node2);
}
