/*
 * Exercises integer rectangles and vectors, hex grid coordinates and two spatial searches. The
 * rect, vector and hex cases check fixed worked values and round trips. The BoolGrid and GeoTree
 * cases build random data from one seeded generator and compare every search with a plain scan of
 * the same data.
 */
using System.Numerics;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Containers2D;
using Ixmeno.Performance;
using Xunit;
using Vector2 = Ixmeno.Geometry.Vector2;

namespace Ixmeno.Tests.Geometry;

public class GridTests
{
	/// <summary>
	/// A fixed seed makes the random grids and operation sequences the same on every run.
	/// </summary>
	readonly System.Random _rand = new(2);

	/// <summary>
	/// Works for any type with these operators. For (3,-4) and (5,6), the sum is (8,2), doubling
	/// gives (16,4), and taking it modulo (5,6) gives (1,4), as asserted below.
	/// </summary>
	static T Combine<T>(T a, T b) where T : IAdditionOperators<T, T, T>, IMultiplyOperators<T, int, T>, IModulusOperators<T, T, T>, IEqualityOperators<T, T, bool>
		=> (a + b) * 2 % b;

	[Fact]
	public void IntRectsAndVectorsRotateClipAndWorkAsGenericNumbers()
	{
		// Read as x, y, width and height, this covers (1,2) to (4,4). A quarter turn about (1,2)
		// sends corner (4,4) to (-1,5), giving x from -1 to 1 and y from 2 to 5.
		var rect = new IntRect(1, 2, 3, 2);
		// Rotating about a point turns the area covered, not each cell's index.
		Assert.Equal(new IntRect(-1, 2, 2, 3), rect.Rotate90Around(new IntVector2(1, 2), 1));
		Assert.Equal(rect, rect.Rotate90(4));
		// x 1 to 4 against 3 to 8 and y 2 to 4 against 3 to 8 overlap only in the single cell at
		// (3,3).
		Assert.Equal(new IntRect(3, 3, 1, 1), rect.FindIntersection(new IntRect(3, 3, 5, 5)));
		// Rects that share no area give null, not an empty rect.
		Assert.Null(rect.FindIntersection(new IntRect(5, 0, 1, 2)));
		Assert.Equal(new IntVector2(1, 4), Combine(new IntVector2(3, -4), new IntVector2(5, 6)));
		Assert.Equal(new IntVector4(1, 4, 2, 3), Combine(new IntVector4(3, -4, 1, 5), new IntVector4(5, 6, 7, 7)));
		Assert.Equal(new IntVector4(1, 2, 3, 4), new IntVector4(new IntVector2(1, 2), new IntVector2(3, 4)));
	}

	[Fact]
	public void HexNeighboursRangesAndPathsAgreeWithDistance()
	{
		var h = new HHex(3, -2);
		var neighbours = h.GetNeighbors().ToList();
		Assert.Equal(6, neighbours.Distinct().Count());
		Assert.All(neighbours, n => Assert.True(h.IsNeighborOf(n)));
		// A range of 2 holds the centre, 6 hexes at distance 1 and 12 at distance 2, making 19 in
		// all.
		Assert.Equal(19, h.GetInRange(2).Distinct().Count());
		Assert.Equal(12, h.GetInRange(2, 2).Count(x => h.DistanceTo(x) == 2));
		var goal = new HHex(-4, 5);
		var path = h.GetStraightPathTo(goal).ToList();
		Assert.Equal(h.DistanceTo(goal), path.Count);
		Assert.Equal(goal, path[^1]);
		// Pairs each step with the one before it, with the start standing before the first step,
		// so the path can have no gaps.
		Assert.All(path.Zip(path.Prepend(h)), step => Assert.True(step.First.IsNeighborOf(step.Second)));
		// The start is left out unless asked for, which is why a path's length equals the
		// distance.
		Assert.Equal(new[] { h }, h.GetStraightPathTo(h, includeStart: true));
		Assert.Equal(h, HHex.FromOffset(h.ToOffset(HexOffsetType.Even), HexOffsetType.Even));
		Assert.Equal(h, h.Rotate(2).Rotate(-2));
	}

	[Theory]
	[InlineData(VHexDirection.SE, 30)]
	[InlineData(VHexDirection.S, 90)]
	[InlineData(VHexDirection.SW, 150)]
	[InlineData(VHexDirection.NW, -150)]
	[InlineData(VHexDirection.N, -90)]
	[InlineData(VHexDirection.NE, -30)]
	public void VHexDirectionsPointWhereTheyAreNamed(VHexDirection direction, float degrees)
	{
		var v = new VHex(2, 5);
		// Y grows downward here: S points at +90° and N at -90°.
		var toward = v.ToPoint().DirectionTo(v.GetAtDirection(direction).ToPoint());
		Assert.True(toward.AngularDistanceTo(Direction.FromDegrees(degrees)) < 1e-4f);
	}

	[Fact]
	public void HexCornersOutlineTheCellThatFromPointPicks()
	{
		var h = new HHex(2, -3);
		var v = new VHex(-1, 4);
		foreach (var (corners, center, pick) in new[] {
			(h.GetCorners().ToList(), h.ToPoint(), (Func<Vector2, bool>)(p => HHex.FromPoint(p) == h)),
			(v.GetCorners().ToList(), v.ToPoint(), p => VHex.FromPoint(p) == v) })
		{
			Assert.Equal(6, corners.Count);
			foreach (var corner in corners)
			{
				// A point just inside a corner must map to the cell, and a point just past it
				// along the line from the centre must not, so the corners lie on the boundary of
				// the cell that FromPoint picks.
				Assert.True(pick(Vector2.Lerp(corner, center, 0.05f)));
				Assert.False(pick(corner + (corner - center) * 0.05f));
			}
		}
		Assert.Equal(6, h.GetEdges().Count());
	}

	[Fact]
	public void BoolGridSearchesFindTheCellsAnArrayScanFinds()
	{
		for (int i = 0; i < 200; i++)
		{
			int w = _rand.Next(1, 12), h = _rand.Next(1, 12);
			var cells = new Fast2DArray<bool>(w, h);
			for (int x = 0; x < w; x++)
				for (int y = 0; y < h; y++)
					cells[x, y] = _rand.Next(3) == 0;
			var offset = new Vector2(-1.5f, 2f);
			var scale = new Vector2(0.5f, 2f);
			var grid = new BoolGrid(cells, offset, scale);
			for (int k = 0; k < 10; k++)
			{
				int x = _rand.Next(w), y = _rand.Next(h);
				// Cells are flipped after the grid is built, so searches must see later writes.
				// The array mirrors each flip.
				grid[x, y] = cells[x, y] = !cells[x, y];
			}
			// Edges off the cell lines: a cell only touching the search counts as touching it in the tree walk.
			var search = new Rect(_rand.Next(-4, 6) * 0.7f + 0.01f, _rand.Next(0, 20) * 1.1f + 0.01f, _rand.Next(1, 8) * 0.9f, _rand.Next(1, 16) * 1.3f);
			foreach (bool value in new[] { true, false })
			{
				var within = new List<IntVector2>();
				var touching = new List<IntVector2>();
				for (int x = 0; x < w; x++)
					for (int y = 0; y < h; y++)
					{
						// Cell (x, y) covers offset + (x, y) × scale, with size scale. For
						// example, cell (2, 1) spans x from -0.5 to 0 and y from 4 to 6.
						var cell = new Rect(offset.X + x * scale.X, offset.Y + y * scale.Y, scale.X, scale.Y);
						if (cells[x, y] == value && search.Contains(cell))
							within.Add(new IntVector2(x, y));
						if (cells[x, y] == value && search.IntersectsWith(cell))
							touching.Add(new IntVector2(x, y));
					}
				Assert.Equal(within.ToHashSet(), grid.FindWithin(search, value).ToHashSet());
				Assert.Equal(touching.ToHashSet(), grid.FindIntersectsWith(search, value).ToHashSet());
				Assert.Equal(touching.Count > 0, grid.IntersectsWith(search, value));
			}
		}
	}

	[Fact]
	public void GeoTreeFindsWhatABruteForceScanFinds()
	{
		var tree = new GeoTree<string, Rect>();
		var items = new Dictionary<int, (string Obj, Rect Pos, int Layer)>();
		Rect RandomRect() => new(_rand.Next(-50, 50), _rand.Next(-50, 50), _rand.Next(1, 6), _rand.Next(1, 6));
		for (int op = 0; op < 2000; op++)
		{
			// Kinds 0 and 1 add, 2 moves and 3 removes, so about half the operations add. An empty
			// tree always gets an add.
			int kind = _rand.Next(4);
			if (kind <= 1 || items.Count == 0)
			{
				var pos = RandomRect();
				int layer = _rand.Next(3);
				items[tree.AddGetKey("o" + op, pos, layer)] = ("o" + op, pos, layer);
			}
			else
			{
				int key = items.Keys.ElementAt(_rand.Next(items.Count));
				if (kind == 2)
				{
					var pos = RandomRect();
					Assert.True(tree.Move(key, pos));
					items[key] = items[key] with { Pos = pos };
				}
				else
				{
					Assert.True(tree.Remove(key));
					items.Remove(key);
				}
			}
			if (op % 40 != 0)
				continue;
			Assert.Equal(items.Count, tree.Count);
			// Masks 1 to 7 pick among layers 0 to 2 by bit; mask 5 picks layers 0 and 2.
			uint mask = (uint)_rand.Next(1, 8);
			var eligible = items.Values.Where(v => (mask & 1u << v.Layer) != 0).ToList();
			var search = new Rect(_rand.Next(-50, 50), _rand.Next(-50, 50), _rand.Next(1, 30), _rand.Next(1, 30));
			Assert.Equal(eligible.Where(v => search.IntersectsWith(v.Pos)).Select(v => v.Obj).ToHashSet(), tree.FindIntersectsWith(search, mask).Select(g => g.Object).ToHashSet());
			var circle = new Circle(_rand.Next(-50, 50), _rand.Next(-50, 50), _rand.Next(1, 20));
			Assert.Equal(eligible.Where(v => circle.Contains(v.Pos)).Select(v => v.Obj).ToHashSet(), tree.FindWithin(circle, mask).Select(g => g.Object).ToHashSet());
			var point = new Vector2(_rand.Next(-50, 50), _rand.Next(-50, 50));
			var closest = tree.FindClosest(point, mask).ToList();
			// FindClosest lists every eligible item, not just the near ones, in ascending order of
			// distance.
			Assert.Equal(eligible.Count, closest.Count);
			Assert.Equal(closest.Select(c => c.Distance).Order(), closest.Select(c => c.Distance));
			if (eligible.Count > 0)
			{
				Assert.Equal(eligible.Min(v => v.Pos.DistanceTo(point)), closest[0].Distance, 0.0001f);
				Assert.Equal(closest[0].Distance, tree.FindSingleClosest(point, mask)!.Value.Distance, 0.0001f);
			}
		}
	}
}
