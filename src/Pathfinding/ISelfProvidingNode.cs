using System.Collections.Generic;

namespace Ixmeno.Pathfinding;

/// <summary>
/// A node that knows its own neighbours and costs; <see cref="SelfProvidingNodeProvider{TNode}"/>
/// turns such nodes into an <see cref="INodeProvider{TNode}"/>.
/// </summary>
public interface ISelfProvidingNode<TNode>
{
	IEnumerable<TNode> GetAdjacentNodes();

	float GetDistanceTo(TNode node);

	float EstimateDistanceTo(TNode node);
}
