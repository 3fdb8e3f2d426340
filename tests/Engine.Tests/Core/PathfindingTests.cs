/*
 * Exercises the A* pathfinder on a small weighted graph and on grids, along with the grid tools
 * that build adjacency and flood (region label) grids. Node supplies its own edges and estimates
 * distance from x positions. GridProvider walks adjacency flags. The flood-grid wrapper is checked
 * to search only when both ends share a region. Flood labelling is checked on a grid of more than
 * 65535 cells.
 */
using Ixmeno.Geometry;
using Ixmeno.Pathfinding;
using Ixmeno.Performance;
using Xunit;

namespace Ixmeno.Tests.Core;

public class PathfindingTests
{
	sealed class Node(string name, float x) : ISelfProvidingNode<Node>
	{
		public readonly Dictionary<Node, float> Edges = new();
		public IEnumerable<Node> GetAdjacentNodes() => Edges.Keys;
		/// <summary>
		/// Edge cost; asking for a node with no edge to this one throws KeyNotFoundException.
		/// </summary>
		public float GetDistanceTo(Node node) => Edges[node];
		/// <summary>
		/// Straight x distance, which never exceeds the path cost in this graph: S to G is
		/// estimated at 3 and costs 3.
		/// </summary>
		public float EstimateDistanceTo(Node node) => Math.Abs(x - node.X);
		public float X => x;
		public override string ToString() => name;
	}

	/// <summary>
	/// Edges are undirected: the same cost is stored on both ends.
	/// </summary>
	static void Link(Node a, Node b, float cost)
	{
		a.Edges[b] = cost;
		b.Edges[a] = cost;
	}

	[Fact]
	public void AStarFindsShortestPathsAndReusesItsSearchState()
	{
		// Z has no edges, so it is unreachable.
		Node s = new("S", 0), a = new("A", 1), b = new("B", 2), g = new("G", 3), z = new("Z", 10);
		Link(s, a, 1);
		Link(a, b, 1);
		Link(b, g, 1);
		Link(s, g, 5);
		Link(s, b, 3);
		var astar = new AStarPathfinder<Node>(SelfProvidingNodeProvider<Node>.Instance);

		var path = new List<Node>();
		Assert.Equal(1, astar.FindShortestPath(s, a, path));
		path.Clear();
		// S–A–B–G costs 3, beating S–B–G at 4 and the direct edge at 5.
		Assert.Equal(3, astar.FindShortestPath(s, g, path));
		Assert.Equal(new[] { s, a, b, g }, path);
		// An unreachable goal returns positive infinity; null is accepted for the path list.
		Assert.Equal(float.PositiveInfinity, astar.FindShortestPath(s, z, null));
		Assert.False(astar.DidReachMaxIterations);

		// Every reachable node with its cost from S. Z is missing because it has no edges.
		var all = astar.FindAllShortestPaths(s).ToDictionary(p => p.node, p => p.cost);
		Assert.Equal(new Dictionary<Node, float> { [s] = 0, [a] = 1, [b] = 2, [g] = 3 }, all);
		// A fresh pathfinder given a goal still returns the same full cost map.
		var towardG = new AStarPathfinder<Node>(SelfProvidingNodeProvider<Node>.Instance).FindAllShortestPaths(s, g);
		Assert.Equal(all, towardG.ToDictionary(p => p.node, p => p.cost));

		var limited = new AStarPathfinder<Node>(SelfProvidingNodeProvider<Node>.Instance);
		// One iteration cannot reach G, so the search gives up with infinity and sets
		// DidReachMaxIterations.
		Assert.Equal(float.PositiveInfinity, limited.FindShortestPath(s, g, null, maxIterations: 1));
		Assert.True(limited.DidReachMaxIterations);
	}

	/// <summary>
	/// Steps along the adjacency flags; counts the expansions, so a test can see whether a search ran.
	/// </summary>
	sealed class GridProvider(Fast2DArray<AdjacencyFlags> adjacency) : INodeProvider<IntVector2>
	{
		static readonly (AdjacencyFlags flag, int dx, int dy)[] s_steps =
		[
			(AdjacencyFlags.Left, -1, 0), (AdjacencyFlags.Right, 1, 0), (AdjacencyFlags.Top, 0, -1), (AdjacencyFlags.Bottom, 0, 1),
			(AdjacencyFlags.TopLeft, -1, -1), (AdjacencyFlags.TopRight, 1, -1), (AdjacencyFlags.BottomLeft, -1, 1), (AdjacencyFlags.BottomRight, 1, 1),
		];

		public int Expansions;

		public IEnumerable<IntVector2> GetAdjacentNodes(IntVector2 node)
		{
			Expansions++;
			AdjacencyFlags flags = adjacency[node.X, node.Y];
			return s_steps.Where(s => (flags & s.flag) != 0).Select(s => new IntVector2(node.X + s.dx, node.Y + s.dy)).ToList();
		}

		/// <summary>
		/// A step that changes both X and Y is diagonal and costs √2 as a float; straight steps
		/// cost 1.
		/// </summary>
		public float GetDistanceBetween(IntVector2 a, IntVector2 b) => a.X != b.X && a.Y != b.Y ? 1.41421354f : 1;

		public float EstimateDistanceBetween(IntVector2 a, IntVector2 b) => GridTools.CalcGridDistanceBetween(a, b, true);
	}

	[Fact]
	public void FloodedGridWrapperFindsPathsInsideARegionAndSkipsOthers()
	{
		var passable = new Fast2DArray<bool>(5, 3);
		for (int x = 0; x < 5; x++)
			for (int y = 0; y < 3; y++)
				passable[x, y] = x != 2;
		var adjacency = GridTools.CreateAdjacencyGrid(passable, true);
		var flood = GridTools.CreateFloodGrid(adjacency, true);
		Assert.Equal(flood[0, 0], flood[1, 2]);
		Assert.NotEqual(flood[0, 0], flood[4, 0]);
		// Impassable cells get label 0.
		Assert.Equal(0, flood[2, 1]);

		var provider = new GridProvider(adjacency);
		var wrapper = new FloodedGridPathfinderWrapper(flood, new AStarPathfinder<IntVector2>(provider));
		var path = new List<IntVector2>();
		// One diagonal step (1.41421354) plus one straight step (1) gives 2.41421354, checked to 4
		// decimal places.
		Assert.Equal(2.41421354f, wrapper.FindShortestPath(new(0, 0), new(1, 2), path), 4);
		Assert.Equal(new IntVector2[] { new(0, 0), new(1, 1), new(1, 2) }, path);

		int expansions = provider.Expansions;
		Assert.Equal(float.PositiveInfinity, wrapper.FindShortestPath(new(0, 0), new(4, 0), null));
		// Ends in different regions are rejected without a search, so the expansion count is
		// unchanged.
		Assert.Equal(expansions, provider.Expansions);
		Assert.False(wrapper.CheckPathExists(new(2, 0), new(2, 1)));
		// From a wall cell there is no path to another cell, but the same cell as start and goal
		// counts as a path.
		Assert.True(wrapper.CheckPathExists(new(2, 0), new(2, 0)));
	}

	/// <summary>
	/// Labels count the scanned cells in a ushort: the region first met at cell 65535 must still get a non-zero label.
	/// </summary>
	[Fact]
	public async Task FloodGridsLabelRegionsPastTheUShortWrap()
	{
		var passable = new Fast2DArray<bool>(256, 257);
		// Only these two cells are passable. With 256 columns, the first is scan cell 255 × 256 +
		// 255 = 65535.
		passable[255, 255] = passable[255, 256] = true;
		// A cost grid of the same size is built too, and the same assertions check the flood grid
		// made from it.
		var costs = new Fast3DArray<float>(4, 256, 257);
		GridTools.InitializeCosts(costs);
		costs[3, 255, 255] = costs[0, 255, 256] = 1;

		// Both flood grids are built on a pool thread with a 20-second limit. A labelling loop
		// that never ends then fails the test instead of hanging it.
		var floods = await Task.Run(() => new[]
		{
			GridTools.CreateFloodGrid(GridTools.CreateAdjacencyGrid(passable, false), false),
			GridTools.CreateFloodGrid(costs),
		}).WaitAsync(TimeSpan.FromSeconds(20));
		Assert.All(floods, f =>
		{
			Assert.NotEqual(0, f[255, 255]);
			Assert.Equal(f[255, 255], f[255, 256]);
		});
	}
}
