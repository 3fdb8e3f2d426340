/*
 * Runs A*-style and distance-ordered searches over a graph supplied by an INodeProvider, keeping
 * the open queue, open and closed sets, distances and parent links in fields between calls. Each
 * search first decides whether the stored state can be reused: the same start sequence, and for
 * targeted searches the same target, keeps the explored region, and anything else clears
 * everything and seeds the start nodes with distance 0. A changed target only rebuilds the queue
 * priorities of open nodes. Single-path queries then rebuild the route from parent links, while
 * listing queries are lazy iterators that advance the shared state as they are enumerated.
 */
using Ixmeno.Collections;
using Ixmeno.Geometry;
using Ixmeno.Pooling;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ixmeno.Pathfinding;
/// <summary>
/// One instance holds a single search state, so calls with different starts overwrite each other's
/// cached progress.
/// </summary>
public class AStarPathfinder<TNode> : IPathfinder<TNode>
	where TNode : notnull
{
	/// <summary>
	/// Set only when a search stops with nodes still queued, meaning the iteration cap ended it; an
	/// exhausted queue leaves it false.
	/// </summary>
	public bool DidReachMaxIterations { get; private set; }
	/// <summary>
	/// Every provider estimate is multiplied by this, so an estimate of 10 becomes about 10.0001
	/// with the default.
	/// </summary>
	public float HeuristicFactor { get; set; } = 1.00001f;
	/// <summary>
	/// When false, every search clears the stored state and starts over.
	/// </summary>
	public bool EnableCaching { get; set; } = true;
	protected readonly INodeProvider<TNode> _nodeProvider;
	/// <summary>
	/// Nodes already expanded; their distances in _distancesFromStart are final for the cached
	/// start.
	/// </summary>
	private readonly HashSet<TNode> _closed = new();
	private readonly MinQueue<OpenNode> _openQueue = new(_comparer);
	private bool _hasPrevStart;
	private readonly HashSet<TNode> _open = new();
	private readonly Dictionary<TNode, float> _distancesFromStart = new();
	/// <summary>
	/// Parent of each reached non-start node; start nodes never get an entry, which is where
	/// ReconstructPath stops.
	/// </summary>
	private readonly Dictionary<TNode, TNode?> _cameFrom = new();
	/// <summary>
	/// Start sequence of the cached search, compared in order, so {A, B} and {B, A} count as
	/// different starts.
	/// </summary>
	private readonly List<TNode> _prevStart = new();
	/// <summary>
	/// Target whose estimates are included in the current queue priorities; _hasPrevEnd false means
	/// priorities are plain distances.
	/// </summary>
	private TNode? _prevEnd;
	private bool _hasPrevEnd;
	public AStarPathfinder(INodeProvider<TNode> nodeProvider)
	{
		if (nodeProvider == null) throw new ArgumentNullException(nameof(nodeProvider));
		_nodeProvider = nodeProvider;
	}
	public float FindShortestPath(TNode start, TNode end, ICollection<TNode>? path, int maxIterations = int.MaxValue)
	{
		if (start == null) throw new ArgumentNullException(nameof(start));
		if (end == null) throw new ArgumentNullException(nameof(end));
		// The single start is wrapped as a one-element sequence so both overloads share the same
		// cache comparison.
		float cost = FindNodeDistance(Enumerable.Repeat(start, 1), end, maxIterations);
		if (path != null && !float.IsPositiveInfinity(cost))
		{
			// Appends to the caller's collection without clearing it; skipped when the target was
			// not reached.
			ReconstructPath(_cameFrom!, end, path);
		}
		return cost;
	}
	public float FindShortestPath(IEnumerable<TNode> start, TNode end, ICollection<TNode>? path, int maxIterations = int.MaxValue)
	{
		if (start == null) throw new ArgumentNullException(nameof(start));
		if (end == null) throw new ArgumentNullException(nameof(end));
		float cost = FindNodeDistance(start, end, maxIterations);
		if (path != null && !float.IsPositiveInfinity(cost))
		{
			ReconstructPath(_cameFrom!, end, path);
		}
		return cost;
	}
	/// <summary>
	/// Argument checks here run at call time because this method is not an iterator; the search
	/// runs only as the result is enumerated.
	/// </summary>
	public IEnumerable<(TNode node, float cost)> FindAllShortestPaths(TNode start, Predicate<TNode>? filter = null, int maxIterations = int.MaxValue)
	{
		if (start == null) throw new ArgumentNullException(nameof(start));
		return FindAllNodeDistancePairs(Enumerable.Repeat(start, 1), filter, maxIterations);
	}
	public IEnumerable<(TNode node, float cost)> FindAllShortestPaths(IEnumerable<TNode> start, Predicate<TNode>? filter = null, int maxIterations = int.MaxValue)
	{
		if (start == null) throw new ArgumentNullException(nameof(start));
		return FindAllNodeDistancePairs(start, filter, maxIterations);
	}
	public IEnumerable<(TNode node, float cost)> FindAllShortestPaths(TNode start, TNode optimizeTowards, Predicate<TNode>? filter = null, int maxIterations = int.MaxValue)
	{
		if (start == null) throw new ArgumentNullException(nameof(start));
		if (optimizeTowards == null) throw new ArgumentNullException(nameof(optimizeTowards));
		return FindAllNodeDistancePairs(Enumerable.Repeat(start, 1), optimizeTowards, filter, maxIterations);
	}
	public IEnumerable<(TNode node, float cost)> FindAllShortestPaths(IEnumerable<TNode> start, TNode optimizeTowards, Predicate<TNode>? filter = null, int maxIterations = int.MaxValue)
	{
		if (start == null) throw new ArgumentNullException(nameof(start));
		if (optimizeTowards == null) throw new ArgumentNullException(nameof(optimizeTowards));
		return FindAllNodeDistancePairs(start, optimizeTowards, filter, maxIterations);
	}
	/// <summary>
	/// Forces the next search of any kind to rebuild from its start nodes.
	/// </summary>
	public void ClearCache()
	{
		_closed.Clear();
		_openQueue.Clear();
		_open.Clear();
		_distancesFromStart.Clear();
		_cameFrom.Clear();
		_prevStart.Clear();
		_hasPrevStart = false;
		_prevEnd = default;
		_hasPrevEnd = false;
	}
	protected float FindNodeDistance(IEnumerable<TNode> start, TNode end, int maxIterations)
	{
		DidReachMaxIterations = false;
		// Reuse requires caching on, an earlier search, and an identical start sequence; otherwise
		// the state is reset and start nodes are queued with only their estimate as priority.
		if (!EnableCaching || !_hasPrevStart || !start.SequenceEqual(_prevStart))
		{
			_closed.Clear();
			_openQueue.Clear();
			_open.Clear();
			_distancesFromStart.Clear();
			_cameFrom.Clear();
			_prevStart.Clear();
			_hasPrevStart = true;
			_prevEnd = end;
			_hasPrevEnd = true;

			foreach (TNode node in start)
			{
				_prevStart.Add(node);
				_openQueue.Enqueue(new OpenNode(node, EstimateDistanceBetween(node, end)));
				_open.Add(node);
				_distancesFromStart[node] = 0;
			}
		}
		else
		{
			// The target was already expanded by an earlier search from the same start, so its
			// stored distance is returned without iterating.
			if (_closed.Contains(end))
			{
				return _distancesFromStart[end];
			}
			// The target changed, or the last search used plain distances, so open nodes are
			// re-queued with distance plus the new estimate; closed nodes keep their final
			// distances.
			if (!_hasPrevEnd || !EqualityComparer<TNode?>.Default.Equals(_prevEnd, end))
			{
				_openQueue.Clear();
				foreach (TNode node in _open)
				{
					float cost = EstimateDistanceBetween(node, end);
					float totalCost = cost + _distancesFromStart[node];
					var openNode = new OpenNode(node, totalCost);
					_openQueue.Enqueue(openNode);
				}
				_prevEnd = end;
				_hasPrevEnd = true;
			}
		}
		for (int i = 0; i < maxIterations && _openQueue.Count > 0; i++)
		{
			// The lowest-priority node is moved from open to closed before its neighbours are
			// examined.
			OpenNode current = _openQueue.Dequeue();
			TNode currentNode = current.Node;
			_ = _open.Remove(currentNode);
			_ = _closed.Add(currentNode);
			foreach (TNode adjacent in _nodeProvider.GetAdjacentNodes(currentNode))
			{
				// Closed neighbours are skipped, so a node is never reopened once expanded.
				if (_closed.Contains(adjacent)) continue;
				// Candidate distance through the current node, e.g. 4 to current plus an edge of 3
				// gives 7.
				float distanceFromStart = _distancesFromStart[currentNode] + _nodeProvider.GetDistanceBetween(currentNode, adjacent);
				if (!_open.Contains(adjacent))
				{
					float estimatedDistance = EstimateDistanceBetween(adjacent, end);
					float totalDistance = estimatedDistance + distanceFromStart;
					var openNode = new OpenNode(adjacent, totalDistance);
					_openQueue.Enqueue(openNode);
					_ = _open.Add(adjacent);
					_distancesFromStart[adjacent] = distanceFromStart;
					_cameFrom[adjacent] = currentNode;
				}
				else if (distanceFromStart < _distancesFromStart[adjacent])
				{
					// A shorter route to an already open node: its old queue entry is removed and
					// it is re-queued with the lower distance and a new parent.
					float estimatedDistance = EstimateDistanceBetween(adjacent, end);
					float totalDistance = estimatedDistance + distanceFromStart;
					TNode match = adjacent;
					_ = _openQueue.RemoveWhere(oNode => oNode.Node.Equals(match));
					var openNode = new OpenNode(adjacent, totalDistance);
					_openQueue.Enqueue(openNode);
					_distancesFromStart[adjacent] = distanceFromStart;
					_cameFrom[adjacent] = currentNode;
				}
			}
			// The target is checked after its neighbours were opened, so a later search from the
			// same start can continue from them.
			if (currentNode.Equals(end))
			{
				// The returned value is the target's queue priority, its distance plus the scaled
				// estimate from the target to itself.
				return current.TotalEstimatedCost;
			}
		}
		// Reached when the cap stops the loop or the queue empties; both return infinity, and only
		// the first sets the flag.
		DidReachMaxIterations = _openQueue.Count > 0;
		return float.PositiveInfinity;
	}
	/// <summary>
	/// Lists reached nodes in order of distance from the start, yielding each as it is expanded;
	/// stopping the enumeration early leaves the search part-done for the next call to resume.
	/// </summary>
	protected IEnumerable<(TNode node, float cost)> FindAllNodeDistancePairs(IEnumerable<TNode> start, Predicate<TNode>? filter, int maxIterations)
	{
		DidReachMaxIterations = false;
		if (!EnableCaching || !_hasPrevStart || !start.SequenceEqual(_prevStart))
		{
			_closed.Clear();
			_openQueue.Clear();
			_open.Clear();
			_distancesFromStart.Clear();
			_cameFrom.Clear();
			_prevStart.Clear();
			_hasPrevStart = true;
			_hasPrevEnd = false;
			foreach (TNode node in start)
			{
				_prevStart.Add(node);
				// Priorities here are plain distances, so start nodes enter at 0.
				_openQueue.Enqueue(new OpenNode(node, 0));
				_open.Add(node);
				_distancesFromStart[node] = 0;
			}
		}
		else
		{
			// On reuse, every node expanded earlier is yielded first with its final distance.
			foreach (TNode node in _closed)
			{
				if (filter == null || filter(node))
				{
					yield return (node, _distancesFromStart[node]);
				}
			}
			// A previous targeted search left estimates in the priorities, so open nodes are
			// re-queued by distance alone and the flag records that.
			if (_hasPrevEnd)
			{
				_openQueue.Clear();
				foreach (TNode node in _open)
				{
					var openNode = new OpenNode(node, _distancesFromStart[node]);
					_openQueue.Enqueue(openNode);
				}
				_hasPrevEnd = false;
			}
		}
		for (int i = 0; i < maxIterations && _openQueue.Count > 0; i++)
		{
			OpenNode current = _openQueue.Dequeue();
			TNode currentNode = current.Node;
			_ = _open.Remove(currentNode);
			_ = _closed.Add(currentNode);
			foreach (TNode adjacent in _nodeProvider.GetAdjacentNodes(currentNode))
			{
				if (_closed.Contains(adjacent)) continue;
				float distanceFromStart = _distancesFromStart[currentNode] + _nodeProvider.GetDistanceBetween(currentNode, adjacent);
				if (!_open.Contains(adjacent))
				{
					var openNode = new OpenNode(adjacent, distanceFromStart);
					_openQueue.Enqueue(openNode);
					_ = _open.Add(adjacent);
					_distancesFromStart[adjacent] = distanceFromStart;
					_cameFrom[adjacent] = currentNode;
				}
				else if (distanceFromStart < _distancesFromStart[adjacent])
				{
					TNode match = adjacent;
					_ = _openQueue.RemoveWhere(oNode => oNode.Node.Equals(match));
					var openNode = new OpenNode(adjacent, distanceFromStart);
					_openQueue.Enqueue(openNode);
					_distancesFromStart[adjacent] = distanceFromStart;
					_cameFrom[adjacent] = currentNode;
				}
			}
			if (filter == null || filter(currentNode))
			{
				// With distance-only priorities, the dequeued priority equals the node's distance
				// from the start.
				yield return (currentNode, current.TotalEstimatedCost);
			}
		}
		DidReachMaxIterations = _openQueue.Count > 0;
	}
	/// <summary>
	/// Like the plain listing, but the frontier grows toward optimizeTowards first, so nearby
	/// targets are reached in fewer iterations. The reported cost is the distance from the start
	/// alone, without the estimate toward optimizeTowards.
	/// </summary>
	protected IEnumerable<(TNode node, float cost)> FindAllNodeDistancePairs(IEnumerable<TNode> start, TNode optimizeTowards, Predicate<TNode>? filter, int maxIterations)
	{
		DidReachMaxIterations = false;
		// Reuse here also needs a stored target equal to optimizeTowards, so state left by a plain
		// listing, which clears _hasPrevEnd, always triggers a reset.
		if (!EnableCaching ||
			!_hasPrevStart ||
			!_hasPrevEnd ||
			!start.SequenceEqual(_prevStart) ||
			!optimizeTowards.Equals(_prevEnd))
		{
			_closed.Clear();
			_openQueue.Clear();
			_open.Clear();
			_distancesFromStart.Clear();
			_cameFrom.Clear();
			_prevStart.Clear();
			_hasPrevStart = true;
			_prevEnd = optimizeTowards;
			_hasPrevEnd = true;
			foreach (TNode node in start)
			{
				_prevStart.Add(node);
				float cost = EstimateDistanceBetween(node, optimizeTowards);
				_openQueue.Enqueue(new OpenNode(node, cost));
				_ = _open.Add(node);
				_distancesFromStart[node] = 0;
			}
		}
		else
		{
			// Nodes expanded by the matching earlier search are yielded first with their final
			// distances.
			foreach (TNode node in _closed)
			{
				if (filter == null || filter(node))
				{
					yield return (node, _distancesFromStart[node]);
				}
			}
			if (!_hasPrevEnd || !_prevEnd!.Equals(optimizeTowards))
			{
				_openQueue.Clear();
				foreach (TNode node in _open)
				{
					float cost = EstimateDistanceBetween(node, optimizeTowards);
					float totalCost = cost + _distancesFromStart[node];
					var openNode = new OpenNode(node, totalCost);
					_openQueue.Enqueue(openNode);
				}
				_prevEnd = optimizeTowards;
				_hasPrevEnd = true;
			}
		}
		for (int i = 0; i < maxIterations && _openQueue.Count > 0; i++)
		{
			OpenNode current = _openQueue.Dequeue();
			TNode currentNode = current.Node;
			_ = _open.Remove(currentNode);
			_ = _closed.Add(currentNode);
			foreach (TNode adjacent in _nodeProvider.GetAdjacentNodes(currentNode))
			{
				if (_closed.Contains(adjacent)) continue;
				float distanceFromStart = _distancesFromStart[currentNode] + _nodeProvider.GetDistanceBetween(currentNode, adjacent);
				if (!_open.Contains(adjacent))
				{
					float estimatedDistance = EstimateDistanceBetween(adjacent, optimizeTowards);
					float totalDistance = estimatedDistance + distanceFromStart;
					var openNode = new OpenNode(adjacent, totalDistance);
					_openQueue.Enqueue(openNode);
					_ = _open.Add(adjacent);
					_distancesFromStart[adjacent] = distanceFromStart;
					_cameFrom[adjacent] = currentNode;
				}
				else if (distanceFromStart < _distancesFromStart[adjacent])
				{
					float estimatedDistance = EstimateDistanceBetween(adjacent, optimizeTowards);
					float totalDistance = estimatedDistance + distanceFromStart;
					TNode match = adjacent;
					_ = _openQueue.RemoveWhere(oNode => oNode.Node.Equals(match));
					var openNode = new OpenNode(adjacent, totalDistance);
					_openQueue.Enqueue(openNode);
					_distancesFromStart[adjacent] = distanceFromStart;
					_cameFrom[adjacent] = currentNode;
				}
			}
			if (filter == null || filter(currentNode))
			{
				// The cost yielded here is the stored distance from the start, not the queue
				// priority, which includes the estimate toward optimizeTowards.
				yield return (currentNode, _distancesFromStart[currentNode]);
			}
		}
		DidReachMaxIterations = _openQueue.Count > 0;
	}
	/// <summary>
	/// All estimates pass through here so HeuristicFactor is applied in one place.
	/// </summary>
	protected float EstimateDistanceBetween(TNode n1, TNode n2)
	{
		return _nodeProvider.EstimateDistanceBetween(n1, n2) * HeuristicFactor;
	}
	/// <summary>
	/// Walks parent links back from the end into a temporary list, disposed by the using
	/// declaration, then adds them in reverse; with parents C→B and B→A, ending at C gives A, B, C.
	/// </summary>
	private static void ReconstructPath(IDictionary<TNode, TNode?> cameFrom, TNode end, ICollection<TNode> path)
	{
		using TempList<TNode> _path = TempList<TNode>.Alloc();
		_path.Add(end);
		// Stops at a node with no parent entry or a null parent, which is a start node.
		while (cameFrom.TryGetValue(end, out TNode? prevEnd) && prevEnd != null)
		{
			end = prevEnd;
			_path.Add(end);
		}
		for (int i = _path.Count - 1; i >= 0; i--)
		{
			path.Add(_path[i]);
		}
	}
	private static readonly OpenNodeComparer _comparer = new();
	private readonly struct OpenNode
	{
		public readonly TNode Node;
		public readonly float TotalEstimatedCost;
		public OpenNode(TNode node, float totalEstimatedCost)
		{
			Node = node;
			TotalEstimatedCost = totalEstimatedCost;
		}
	}
	private class OpenNodeComparer : IComparer<OpenNode>
	{
		public int Compare(OpenNode node1, OpenNode node2)
		{
			// Orders entries by the sign of the difference of their priorities.
			return Mathx.Sign(node1.TotalEstimatedCost - node2.TotalEstimatedCost);
		}
	}
}
