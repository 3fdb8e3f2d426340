using System.Collections.Generic;

namespace Ixmeno.Pathfinding
{
    /// <summary>
    /// A singleton <see cref="INodeProvider{NodeT}"/> implementation for types <typeparamref name="TNode"/> that are
    /// also <see cref="ISelfProvidingNode{TNode}"/>, which implements all pathfinder methods of <see cref="INodeProvider{NodeT}"/>
    /// by deferring to members of the <typeparamref name="TNode"/>'s <see cref="ISelfProvidingNode{TNode}"/> interface.
    /// </summary>
    /// <typeparam name="TNode">The type of node being provided to a given <see cref="IPathfinder{NodeT}"/>.</typeparam>
    /// <remarks>
    /// This allows for simple use of self-propagating nodes within any <see cref="IPathfinder{NodeT}"/> and its related path-finding
    /// methods.
    /// </remarks>
    public class SelfProvidingNodeProvider<TNode> : INodeProvider<TNode>
        where TNode : ISelfProvidingNode<TNode>
    {
        /// <summary>
        /// A singleton instance of this node provider.
        /// </summary>
        public static readonly SelfProvidingNodeProvider<TNode> Instance = new SelfProvidingNodeProvider<TNode>();

        /// <summary>
        /// Constructs a new self-contained pathfinding node provider.
        /// </summary>
        private SelfProvidingNodeProvider()
        {

        }

        /// <inheritdoc/>
        public IEnumerable<TNode> GetAdjacentNodes(TNode node)
        {
            // The provider holds no state, so the one shared Instance serves every pathfinder.
            // Each call forwards to the node, with node1 as the receiver.
            return node.GetAdjacentNodes();
        }

        /// <inheritdoc/>
        public float GetDistanceBetween(TNode node1, TNode node2)
        {
            // This is the exact cost, as opposed to the heuristic below. The value and its
            // symmetry come entirely from TNode.
            return node1.GetDistanceTo(node2);
        }

        /// <inheritdoc/>
        public float EstimateDistanceBetween(TNode node1, TNode node2)
        {
            // This is the heuristic estimate, computed by node1 toward node2.
            return node1.EstimateDistanceTo(node2);
        }
    }
}
