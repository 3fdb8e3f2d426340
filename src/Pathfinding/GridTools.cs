using Ixmeno.Geometry;
using Ixmeno.Performance;
using System;
using System.Collections.Generic;

namespace Ixmeno.Pathfinding
{
    /// <summary>
    /// Contains common pathfinding-related functionality related to 2D tile-based grids.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Pathfinding over a 2D grid can be sped-up dramatically by precomputing 2D, static information about the grid, such
    /// as whether adjacent grid cells are passable or 'connected', using <see cref="CreateAdjacencyGrid(Fast2DArray{bool}, bool)"/>, or the minimum
    /// cost of moving through each cell in the grid, using <see cref="CreateFloodGrid(Fast2DArray{AdjacencyFlags}, bool)"/> (alternatively 
    /// <see cref="CreateFloodGrid(Fast2DArray{AdjacencyFlags}, bool, IntRect)"/>). These results are called 'flood grids'.
    /// </para>
    /// <para>
    /// The 'adjacency grid' approach (using <see cref="AdjacencyFlags"/>) is best for tile-based <b>pathfinding</b> whereas the 'cost grid' approach 
    /// (using <see cref="float"/>) is best for path-free <b>navigation</b> and <b>heatmap generation</b>.
    /// </para>
    /// <para>
    /// When using the 'adjacency grid' approach, the 'flood grid' is similar to the <see cref="Fast2DArray{T}"/> grid generated
    /// by a 'Lee' floodfill algorithm, and uses the same approach as a 'connected component labeling' algorithm. The purpose of its
    /// creation is to determine areas that are 'connected' -- possible to path to each other. In contrast, the 'cost grid' approach determines the
    /// minimum cost of moving out from cell in the grid in each direction.
    /// </para>
    /// <para>
    /// Rather than being instantiated, <see cref="Fast2DArray{T}"/>s like this are created and cached for speed, then passed into flood-based
    /// pathfinding queries in order to speed them up.
    /// </para>
    /// <para>
    /// For additional information about Flood Fill pathfinding, see <see href="https://en.wikipedia.org/wiki/Flood_fill"/>
    /// and its related/referenced pages, as well as
    /// <see href="http://lodev.org/cgtutor/floodfill.html"/>.
    /// </para>
    /// </remarks>
    public static class GridTools
    {
        #region Public Static Methods

        /// <summary>
        /// Calculates an additive distance from the perimeter of one grid cell to another.
        /// </summary>
        /// <param name="p1">The point on the perimiter of one grid cell.</param>
        /// <param name="p2">The 2D grid location of the right of the two cells.</param>
        /// <param name="diagonalsAllowed">True if travelling diagonally is allowed, or false if not.</param>
        /// <param name="straightCost">The cost of moving one cell to the left, right, top, or bottom.</param>
        /// <param name="diagonalCost">The cost of moving diagonally one cell to the top-left, top-right, bottom-left, or bottom-right.</param>
        /// <returns>The distance across the grid between the perimeter of the first grid cell to the perimeter
        /// of the second, which will be perpendicular to its closest perimeter edge.</returns>
        public static float CalcGridDistanceBetween(IntVector2 p1, IntVector2 p2, bool diagonalsAllowed, float straightCost = 1, float diagonalCost = 1.41421354f)
        {
            // The single cell is treated as a 1x1 rectangle, so the distance is measured to that
            // cell's edge and is 0 when p1 lies on p2.
            return CalcGridDistanceBetween(p1, new IntRect(p2, IntVector2.One), diagonalsAllowed, straightCost, diagonalCost);
        }

        /// <summary>
        /// Calculates an additive distance from a specific point on the perimiter of one grid cell to a rectangl
        /// of grid cells on the other side.
        /// </summary>
        /// <param name="p1">The point on the perimiter of one grid cell.</param>
        /// <param name="r">The 2D grid location of the rectangle of cells on the right side.</param>
        /// <param name="diagonalsAllowed">True if travelling diagonally is allowed, or false if not.</param>
        /// <param name="straightCost">The cost of moving one cell to the left, right, top, or bottom.</param>
        /// <param name="diagonalCost">The cost of moving diagonally one cell to the top-left, top-right, bottom-left, or bottom-right.</param>
        /// <returns>The distance across the grid between the point on the perimeter of one of
        /// the grid cells on the first side and the closest location on the perimeter of an
        /// adjacent cell on the second side, which will be perpendicular to its perimeter edge.</returns>
        public static float CalcGridDistanceBetween(IntVector2 p1, IntRect r, bool diagonalsAllowed, float straightCost = 1, float diagonalCost = 1.41421354f)
        {
            // dx is the number of whole columns between p1 and the rectangle, and 0 when p1.X lies
            // inside it. Right is exclusive, so the last column is Right - 1. For Left = 2, Right
            // = 5 and p1.X = 7, dx = max(2 - 7, 7 - 5 + 1, 0) = 3.
            int dx = Mathx.Max(Mathx.Max(r.Left - p1.X, p1.X - r.Right + 1), 0);
            // dy follows the same rule for rows, with Bottom exclusive.
            int dy = Mathx.Max(Mathx.Max(r.Top - p1.Y, p1.Y - r.Bottom + 1), 0);
            // This is the Manhattan distance, used directly when diagonals are off.
            int dmin = dx + dy;

            // Account for diagonal travel if this is allowed
            if (diagonalsAllowed)
            {
                // Each diagonal step uses up one column and one row, so the number of diagonal
                // steps is the smaller gap.
                int dxy = Mathx.Min(dx, dy);
                // What remains after the diagonal steps is straight travel along one axis, equal
                // to |dx - dy|.
                int dstraight = dmin - 2 * dxy;

                // For dx = 3, dy = 1 with the default costs: one diagonal (1.414) plus two
                // straight steps (2) gives 3.414.
                return dstraight * straightCost + dxy * diagonalCost;
            }
            else
            {
                // For dx = 3, dy = 1 this gives 4 * straightCost.
                return dmin * straightCost;
            }
        }

        #endregion

        #region Adjacency Grids

        /// <summary>
        /// Creates an adjacency grid for the specified passability grid.
        /// </summary>
        /// <param name="passability">The passability state 2D grid/array.</param>
        /// <param name="diagonalsAllowed">True if diagonal travel is allowed, or false if not.</param>
        /// <returns>The adjacency grid 2D array with the same dimensions as the specified passability grid.</returns>
        /// <see cref="CreateAdjacencyGrid(Fast2DArray{bool}, bool, IntRect)"/>
        /// <see cref="CreateFloodGrid(Fast2DArray{AdjacencyFlags}, bool)"/>
        public static Fast2DArray<AdjacencyFlags> CreateAdjacencyGrid(Fast2DArray<bool> passability, bool diagonalsAllowed)
        {
            // Checked here because Width and Height are read before the full overload runs its own
            // checks.
            if (passability == null) { throw new ArgumentNullException(nameof(passability)); }

            IntRect rect = new IntRect(0, 0, passability.Width, passability.Height);
            return CreateAdjacencyGrid(passability, diagonalsAllowed, rect);
        }

        /// <summary>
        /// Creates an adjacency grid/data-structure to represent all nodes and how they are adjacent to/connected to one another.
        /// </summary>
        /// <param name="passability">The passability grid 2D array/grid.</param>
        /// <param name="diagonalsAllowed">True if diagonal travel is allowed, or false if not.</param>
        /// <param name="rect">The sub-region of <paramref name="passability"/> to examine.</param>
        /// <returns>The adjacency grid 2D array.</returns>
        /// <remarks>
        /// <para>
        /// The adjacency grid is used to track all adjacency (connection) information about the passability grid, and allows
        /// the precomputation for adjacency information when path-finding. This is both a memory-efficient storage mechanism
        /// and allows pathfinding solvers to accelerate their search decision process by using simple bit-mask operations.
        /// </para>
        /// <para>
        /// The adjacency grid is part one of a '2 step' grid building processing, where the grid must also be fed into
        /// <see cref="CreateFloodGrid(Fast2DArray{AdjacencyFlags}, bool, IntRect)"/> to produce the 'flood' grid.
        /// </para>
        /// <para>
        /// Adjacency grids produced for pathfinding purposes must be invalidated and re-created whenever the passability
        /// grid data is changed. Otherwise, pathfinding information will be inaccurate (stale).
        /// </para>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="passability"/> was null.</exception>
        /// <exception cref="ArgumentException"><paramref name="rect"/> is out of bounds of <paramref name="passability"/>.</exception>
        /// <see cref="CreateFloodGrid(Fast2DArray{AdjacencyFlags}, bool)"/>
        public static Fast2DArray<AdjacencyFlags> CreateAdjacencyGrid(Fast2DArray<bool> passability, bool diagonalsAllowed, IntRect rect)
        {
            // Check for invalid arguments
            if(passability == null) { throw new ArgumentNullException(nameof(passability)); }
            // Right and Bottom are exclusive, so they may equal Width and Height. A zero-sized
            // rect passes and gives an empty result.
            if(rect.Left < 0 || rect.Top < 0 || rect.Right > passability.Width || rect.Bottom > passability.Height)
            {
                throw new ArgumentException("Specified sub-region rectangle is out of bounds of the specified passability grid.", nameof(rect));
            }

            // Allocate result grid
            Fast2DArray<AdjacencyFlags> result = new Fast2DArray<AdjacencyFlags>(rect.Width, rect.Height);
            
            // Create adjacency information for each valid node
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                // The loops run in passability coordinates, and the result is written at offsets
                // relative to rect.
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    // Create adjacency information for this node, only if the node itself is valid
                    if (IsValidNode(passability, new IntVector2(x, y), rect))
                    {
                        // Impassable cells are skipped and keep the default 0. A passable cell
                        // whose neighbours are all blocked also ends up with 0, and the flood fill
                        // treats both cases alike and leaves them unlabelled.
                        AdjacencyFlags flags = 0;

                        //
                        // Sample in all 4 directions, skipping out-of-excluded regions, out-of-bounds, and non-navigable locations
                        //

                        // left
                        flags |= (IsValidNode(passability, new IntVector2(x - 1, y), rect) ? AdjacencyFlags.Left : 0);

                        // right
                        flags |= (IsValidNode(passability, new IntVector2(x + 1, y), rect) ? AdjacencyFlags.Right : 0);

                        // top
                        flags |= (IsValidNode(passability, new IntVector2(x, y - 1), rect) ? AdjacencyFlags.Top : 0);
                        
                        // bottom
                        flags |= (IsValidNode(passability, new IntVector2(x, y + 1), rect) ? AdjacencyFlags.Bottom : 0);

                        // If diagonals are allowed, sample in all 4 diagonal directions, and enable those bits
                        if (diagonalsAllowed)
                        {
                            // bottom right
                            flags |= (IsValidNode(passability, new IntVector2(x + 1, y + 1), rect) ? AdjacencyFlags.BottomRight : 0);

                            // bottom left
                            flags |= (IsValidNode(passability, new IntVector2(x - 1, y + 1), rect) ? AdjacencyFlags.BottomLeft : 0);

                            // top right
                            flags |= (IsValidNode(passability, new IntVector2(x + 1, y - 1), rect) ? AdjacencyFlags.TopRight : 0);

                            // top left
                            flags |= (IsValidNode(passability, new IntVector2(x - 1, y - 1), rect) ? AdjacencyFlags.TopLeft : 0);
                        }

                        // Set this nodes adjacency flags in the result grid
                        result[x - rect.X, y - rect.Y] = flags;
                    }
                }
            }

            // Neighbours outside rect are never flagged, so rect acts as the edge of the grid even
            // when passability continues past it.
            return result;
        }

        /// <summary>
        /// Creates a 'flood grid' from a given node adjacency grid.
        /// </summary>
        /// <param name="adjacency">The adjacency grid that was precomputed by <see cref="CreateAdjacencyGrid(Fast2DArray{bool}, bool)"/>.</param>
        /// <param name="diagonalsAllowed">True if diagonals are allowed, or false if not.</param>
        /// <returns>The adjacency graph/grid that was generated by using the 'Lee algorithm' to label all of the 'flooded' regions
        /// of the passable area, where the adjacency grid's entire contents.</returns>
        /// <see cref="CreateAdjacencyGrid(Fast2DArray{bool}, bool)"/>
        public static Fast2DArray<ushort> CreateFloodGrid(Fast2DArray<AdjacencyFlags> adjacency, bool diagonalsAllowed)
        {
            // Checked here because Width and Height are read before the full overload runs.
            if (adjacency == null) { throw new ArgumentNullException(nameof(adjacency)); }

            IntRect rect = new IntRect(0, 0, adjacency.Width, adjacency.Height);
            return CreateFloodGrid(adjacency, diagonalsAllowed, rect);
        }

        /// <summary>
        /// Creates a 'flood grid' from a given node adjacency grid.
        /// </summary>
        /// <param name="adjacency">The adjacency grid that was precomputed by <see cref="CreateAdjacencyGrid(Fast2DArray{bool}, bool, IntRect)"/>.</param>
        /// <param name="diagonalsAllowed">True if diagonals are allowed, or false if not.</param>
        /// <param name="rect">The sub-region of the adjacency grid that <paramref name="adjacency"/> should be read from.</param>
        /// <returns>The adjacency graph/grid that was generated by using the 'Lee algorithm' to label all of the 'flooded' regions
        /// of the passable area, where the adjacency grid's entire contents.</returns>
        /// <remarks>
        /// <para>
        /// A flood grid is a single-channel image where each color corresponds to a given 'flooded' region. Each color within
        /// the resultant image/array corresponds to a single connected area of the graph, and volumetric search is able to be
        /// performed by simple filling an area out via simple recursive or queue-based algorithm (that is, the 'Lee algorithm' is
        /// the recursive approach to a 'Flood Fill').
        /// </para>
        /// <para>
        /// This kind of grid makes pathfinding queries trivial and near-instantaneous in many cases, as it is easy to determine whether
        /// two points are on the same connected region or not.
        /// </para>
        /// <para>
        /// For information about the Flood Fill algorithm, see <see href="http://lodev.org/cgtutor/floodfill.html"/>.
        /// </para>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="adjacency"/> was null.</exception>
        /// <exception cref="ArgumentException"><paramref name="rect"/> is out of bounds of <paramref name="adjacency"/>.</exception>
        /// <see cref="CreateAdjacencyGrid(Fast2DArray{bool}, bool)"/>
        public static Fast2DArray<ushort> CreateFloodGrid(Fast2DArray<AdjacencyFlags> adjacency, bool diagonalsAllowed, IntRect rect)
        {
            // Check for invalid arguments
            if(adjacency == null) { throw new ArgumentNullException(nameof(adjacency)); }
            // Right and Bottom are exclusive bounds, so equality with Width or Height is allowed.
            if(rect.Left < 0 || rect.Top < 0 || rect.Right > adjacency.Width || rect.Bottom > adjacency.Height)
            {
                throw new ArgumentException("Specified sub-region rectangle is out of bounds of the specified adjacency grid.", nameof(rect));
            }
            
            // Create a result grid and populate it with the full image boundaries of the specified adjacency
            Fast2DArray<ushort> result = new Fast2DArray<ushort>(rect.Width, rect.Height);

            // Labels start at 1, so 0 in the result always means the cell is unlabelled, blocked
            // or isolated.
            ushort u = 1;
            // One queue is shared across all seeds. The inner loop drains it fully, so it is
            // always empty before the next seed.
            Queue<IntVector2> searchQueue = new Queue<IntVector2>();
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    // Add this point as the first point to search from
                    searchQueue.Enqueue(new IntVector2(x, y));
                    // This is a breadth-first fill outward from the seed cell. Every cell it
                    // reaches receives the current label u.
                    while (searchQueue.Count > 0)
                    {
                        // Get the next point to search
                        IntVector2 p = searchQueue.Dequeue();
                        // Adjacency is indexed with absolute coordinates, while the result is
                        // indexed relative to rect.Left and rect.Top.
                        AdjacencyFlags neighbors = adjacency[p.X, p.Y];

                        // If this point hasn't been found yet and isn't locked off, then add it to the
                        // flood map, and enqueue all of its neighbors for checking.
                        if (rect.Contains(p) && result[p.X - rect.Left, p.Y - rect.Top] == 0 && neighbors != 0)
                        {
                            // A cell is marked when it is dequeued, not when it is enqueued. A
                            // cell can therefore be queued more than once, but only the first
                            // visit labels it, because later visits fail the == 0 test.
                            result[p.X - rect.Left, p.Y - rect.Top] = u;

                            // Check all 4 cardinal directions for a neighbor
                            // Check the top
                            if ((neighbors & AdjacencyFlags.Top) != 0)
                            {
                                // Top means y - 1, so rows grow downward. Bottom is y + 1.
                                searchQueue.Enqueue(new IntVector2(p.X, p.Y - 1));
                            }

                            // Check the left
                            if ((neighbors & AdjacencyFlags.Left) != 0)
                            {
                                searchQueue.Enqueue(new IntVector2(p.X - 1, p.Y));
                            }

                            // Check the right
                            if ((neighbors & AdjacencyFlags.Right) != 0)
                            {
                                searchQueue.Enqueue(new IntVector2(p.X + 1, p.Y));
                            }

                            // Check the bottom
                            if ((neighbors & AdjacencyFlags.Bottom) != 0)
                            {
                                searchQueue.Enqueue(new IntVector2(p.X, p.Y + 1));
                            }

                            // If diagonals are allowed, check them as well
                            if (diagonalsAllowed)
                            {
                                // Check the top-left
                                if ((neighbors & AdjacencyFlags.TopLeft) != 0)
                                {
                                    searchQueue.Enqueue(new IntVector2(p.X - 1, p.Y - 1));
                                }

                                // Check the top-right
                                if ((neighbors & AdjacencyFlags.TopRight) != 0)
                                {
                                    searchQueue.Enqueue(new IntVector2(p.X + 1, p.Y - 1));
                                }

                                // Check the bottom-left
                                if ((neighbors & AdjacencyFlags.BottomLeft) != 0)
                                {
                                    searchQueue.Enqueue(new IntVector2(p.X - 1, p.Y + 1));
                                }

                                // Check the bottom-right
                                if ((neighbors & AdjacencyFlags.BottomRight) != 0)
                                {
                                    searchQueue.Enqueue(new IntVector2(p.X + 1, p.Y + 1));
                                }
                            }
                        }
                    }
                    // u advances for every scanned cell, including seeds that were already
                    // labelled or blocked. Labels are not consecutive: a region's label is 1 plus the
                    // row-major index, within rect, of its first scanned cell.
                    // For a rect 4 wide, a region first met at (1, 2) gets 1 + 2*4 + 1 = 10.
                    // Because u is a ushort, it wraps after 65535 increments, so in a larger rect two
                    // regions can share a label; it skips 0, which would leave a region unmarked and
                    // its cells queueing each other forever.
                    if (++u == 0) { u = 1; }
                }
            }

            // Two cells are mutually reachable exactly when both hold the same non-zero label, unless the
            // label wrapped above.
            return result;
        }

        #endregion

        #region Cost Grids

        /// <summary>
        /// Creates a simple 'flood-grid' from the specified cost grid.
        /// </summary>
        /// <param name="costs">The cost grid/array.</param>
        /// <returns>The resultant flood grid.</returns>
        /// <remarks>
        /// <para>
        /// This overload assumes that all costs in the cost grid are valid, and produces a simple 'flood grid' where each 'island' or 'blob' region
        /// of traversable (that is, non-infinite cost) areas are connected and labeled with a distinct number, starting from 1.
        /// </para>
        /// <para>
        /// This is akin to a 'lee' image, where a specific node location is specified and the flood is used that as a starting point
        /// to track all 'connected' points. Using this overload does not use any previous state, and thus is the simplest way to get
        /// this kind of flood grid.
        /// </para>
        /// </remarks>
        public static Fast2DArray<ushort> CreateFloodGrid(Fast3DArray<float> costs)
        {
            // Check for invalid arguments
            if (costs == null) { throw new ArgumentNullException(nameof(costs)); }

            // Allocate flood adjacency and rectangle
            IntRect rect = new IntRect(0, 0, costs.Height, costs.Depth);
            // The cost array is laid out as [direction, x, y]. Width is the direction count,
            // Height the x extent and Depth the y extent.
            return CreateFloodGrid(costs, rect);
        }

        /// <summary>
        /// Creates a simple 'flood-grid' from the specified cost grid within a specific sub-region rectangle.
        /// </summary>
        /// <param name="costs">The cost grid/array.</param>
        /// <param name="rect">The grid sub-region to which this flood-fill operation is constrained. Used as if it was the boundaries of the grid.</param>
        /// <returns>The resultant flood grid.</returns>
        /// <remarks>
        /// <para>
        /// This overload does not use any previously flooded region input, and simply creates with 'label' the results has an adjacency grid.
        /// </para>
        /// </remarks>
        public static Fast2DArray<ushort> CreateFloodGrid(Fast3DArray<float> costs, IntRect rect)
        {
            // Check for invalid arguments
            if (costs == null) { throw new ArgumentNullException(nameof(costs)); }
            // Direction slots are 0 top, 1 left, 2 right and 3 bottom. With 8 slots they continue
            // with 4 top-left, 5 top-right, 6 bottom-left and 7 bottom-right.
            if ((costs.Width != 4) && (costs.Width != 8)) { throw new ArgumentException("The first dimension of the specified costs array must have a length of either 4 or 8 depending on whether diagonals are allowed.", nameof(costs)); }
            // Height bounds x and Depth bounds y, with Right and Bottom exclusive.
            if (rect.Left < 0 || rect.Top < 0 || rect.Right > costs.Height || rect.Bottom > costs.Depth)
            {
                throw new ArgumentException("Specified sub-region rectangle is out of bounds of the specified adjacency grid.", nameof(rect));
            }

            // Allocate return value
            Fast2DArray<ushort> result = new Fast2DArray<ushort>(rect.Width, rect.Height);

            // Allocate a searchQueue for the flood fill
            ushort u = 1;
            // The queue is shared across seeds and is always empty when a new seed is enqueued.
            Queue<IntVector2> searchQueue = new Queue<IntVector2>();
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    // Add this point as the first point to search from
                    searchQueue.Enqueue(new IntVector2(x, y));
                    while (searchQueue.Count > 0)
                    {
                        // Get the next point to search
                        IntVector2 p = searchQueue.Dequeue();

                        // If this point hasn't been found yet and isn't locked off, then add it to the
                        // flood map, and enqueue all of its neighbors for checking.
                        if (rect.Contains(p) && result[p.X - rect.Left, p.Y - rect.Top] == 0 && IsAnyCostSet(costs, p.X, p.Y, costs.Width))
                        {
                            // A cell is labelled only if at least one direction has a cost other
                            // than +Infinity. Any other value counts as an open edge, including
                            // NaN, negative values and -Infinity.
                            result[p.X - rect.Left, p.Y - rect.Top] = u;

                            // Check for an edge to the top
                            if (!float.IsPositiveInfinity(costs[0, p.X, p.Y])) { searchQueue.Enqueue(new IntVector2(p.X, p.Y - 1)); }

                            // Check for an edge to the left
                            if (!float.IsPositiveInfinity(costs[1, p.X, p.Y])) { searchQueue.Enqueue(new IntVector2(p.X - 1, p.Y)); }

                            // Check for an edge to the right
                            if (!float.IsPositiveInfinity(costs[2, p.X, p.Y])) { searchQueue.Enqueue(new IntVector2(p.X + 1, p.Y)); }

                            // Check for an edge to the bottom
                            if (!float.IsPositiveInfinity(costs[3, p.X, p.Y])) { searchQueue.Enqueue(new IntVector2(p.X, p.Y + 1)); }

                            // Check for diagonals being allowed
                            if(costs.Width == 8)
                            {
                                // Check for an edge to the top-left
                                if (!float.IsPositiveInfinity(costs[4, p.X, p.Y])) { searchQueue.Enqueue(new IntVector2(p.X - 1, p.Y - 1)); }

                                // Check for an edge to the top-right
                                if (!float.IsPositiveInfinity(costs[5, p.X, p.Y])) { searchQueue.Enqueue(new IntVector2(p.X + 1, p.Y - 1)); }

                                // Check for an edge to the bottom-left
                                if (!float.IsPositiveInfinity(costs[6, p.X, p.Y])) { searchQueue.Enqueue(new IntVector2(p.X - 1, p.Y + 1)); }

                                // Check for an edge to the bottom-right
                                if (!float.IsPositiveInfinity(costs[7, p.X, p.Y])) { searchQueue.Enqueue(new IntVector2(p.X + 1, p.Y + 1)); }
                            }
                        }
                    }
                    // As in the adjacency version, u advances per scanned cell, so labels are
                    // distinct but not consecutive. Past the wrap, 0 is skipped as above.
                    if (++u == 0) { u = 1; }
                }
            }

            // Edges that lead outside rect are dropped by rect.Contains when dequeued, so the fill
            // never crosses the sub-region edge.
            return result;
        }

        #endregion

        #region Grid Copying

        /// <summary>
        /// Copies the specified sub-region of the given adjacency grid.
        /// </summary>
        /// <param name="adjacency">The adjacency grid whose sub-region to copy.</param>
        /// <param name="rect">The grid sub-region to copy.</param>
        /// <returns>The copied sub-region where all missing areas are filled in.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="adjacency"/> was null.</exception>
        /// <exception cref="ArgumentException"><paramref name="rect"/> is out of bounds of <paramref name="adjacency"/>.</exception>
        /// <remarks>
        /// This method will automatically neutralize out-of-bounds adjacencies on the edge of the sub-region, while
        /// also ensuring to copy over all relevant in-bounds adjacencies.
        /// </remarks>
        public static Fast2DArray<AdjacencyFlags> CopyAdjacency(Fast2DArray<AdjacencyFlags> adjacency, IntRect rect)
        {
            // Adjacency flags are never changed in place; the clipped values go only into the new
            // grid.
            if (adjacency == null) { throw new ArgumentNullException(nameof(adjacency)); }

            // Check for invalid arguments
            if (rect.Left < 0 || rect.Top < 0 || rect.Right > adjacency.Width || rect.Bottom > adjacency.Height)
            {
                throw new ArgumentException("Specified sub-region rectangle is out of bounds of the specified adjacency grid.", nameof(rect));
            }

            // Create a copied adjacency grid
            Fast2DArray<AdjacencyFlags> result = new Fast2DArray<AdjacencyFlags>(rect.Width, rect.Height);
            
            // Copy all of the adjacency information over
            for (int x = rect.Left; x < rect.Right; x++)
            {
                // Cells are independent, so the x-outer scan order has no effect. Each edge cell
                // loses the flags that point outside rect, and the masks stack at corners. In a
                // rect one column wide, both the left and right masks apply and only Top and
                // Bottom survive.
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    // Copy adjacency information
                    AdjacencyFlags flags = adjacency[x, y];

                    // Correct adjacencies on the outer edges of the specified sub-region rectangle
                    if (x == rect.Left) { flags &= AdjacencyFlags.Top | AdjacencyFlags.TopRight | AdjacencyFlags.Right | AdjacencyFlags.Bottom | AdjacencyFlags.BottomRight; }
                    // Each mask keeps only the directions that stay inside rect from that edge.
                    if (x == rect.Right - 1) { flags &= AdjacencyFlags.TopLeft | AdjacencyFlags.Top | AdjacencyFlags.Left | AdjacencyFlags.BottomLeft | AdjacencyFlags.Bottom; }
                    if (y == rect.Top) { flags &= AdjacencyFlags.Left | AdjacencyFlags.Right | AdjacencyFlags.BottomLeft | AdjacencyFlags.Bottom | AdjacencyFlags.BottomRight; }
                    if (y == rect.Bottom - 1) { flags &= AdjacencyFlags.TopLeft | AdjacencyFlags.Top | AdjacencyFlags.TopRight | AdjacencyFlags.Left | AdjacencyFlags.Right; }

                    // Save adjacency in result grid
                    result[x - rect.Left, y - rect.Top] = flags;
                }
            }

            // The returned grid is indexed from 0, so its cells line up with a rect starting at
            // (0, 0).
            return result;
        }

        /// <summary>
        /// Copies the specified sub-region of the given cost grid.
        /// </summary>
        /// <param name="costs">The cost grid whose sub-region to copy.</param>
        /// <param name="rect">The grid sub-region to copy.</param>
        /// <returns>The copied sub-region where all missing areas are filled in.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="costs"/> was null.</exception>
        /// <exception cref="ArgumentException"><paramref name="rect"/> is out of bounds of <paramref name="costs"/>.</exception>
        /// <remarks>
        /// This method will automatically neutralize out-of-bounds costs on the edge of the sub-region, by making
        /// the cost nonentry, while also ensuring to copy over all relevant in-bounds costs.
        /// </remarks>
        public static Fast3DArray<float> CopyCosts(Fast3DArray<float> costs, IntRect rect)
        {
            // Check for invalid arguments
            if (costs == null) { throw new ArgumentNullException(nameof(costs)); }
            // The direction count is copied into the result, so 4- and 8-way grids keep their
            // layout.
            if ((costs.Width != 4) && (costs.Width != 8)) { throw new ArgumentException("The first dimension of the specified costs array must have a length of either 4 or 8 depending on whether diagonals are allowed.", nameof(costs)); }
            // Height bounds x and Depth bounds y, with Right and Bottom exclusive.
            if (rect.Left < 0 || rect.Top < 0 || rect.Right > costs.Height || rect.Bottom > costs.Depth)
            {
                throw new ArgumentException("Specified sub-region rectangle is out of bounds of the specified costs grid.", nameof(rect));
            }

            // Create a copied adjacency grid
            Fast3DArray<float> result = new Fast3DArray<float>(costs.Width, rect.Width, rect.Height);

            // Copy from costs into result
            float[] nodeNeighborCosts = new float[costs.Width];
            // The result keeps the direction count, sized rect.Width by rect.Height.
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    // Get the neighbor costs for this row
                    for (int i = 0; i < costs.Width; i++)
                    {
                        // The scratch buffer is fully overwritten for every cell, so no value
                        // carries over from the previous cell.
                        nodeNeighborCosts[i] = costs[i, x, y];
                    }

                    // Correct the costs that are on the boundaries, so that they cannot be neighbors
                    if (x == rect.Left) { nodeNeighborCosts[1] = float.PositiveInfinity; if (costs.Width == 8) { nodeNeighborCosts[4] = float.PositiveInfinity; nodeNeighborCosts[6] = float.PositiveInfinity; } }
                    // The right edge closes slot 2, plus slots 5 (top-right) and 7 (bottom-right)
                    // for 8-way grids.
                    if (x == rect.Right - 1) { nodeNeighborCosts[2] = float.PositiveInfinity; if (costs.Width == 8) { nodeNeighborCosts[5] = float.PositiveInfinity; nodeNeighborCosts[7] = float.PositiveInfinity; } }
                    // The top edge closes slot 0, plus slots 4 and 5 for 8-way grids.
                    if (y == rect.Top) { nodeNeighborCosts[0] = float.PositiveInfinity; if (costs.Width == 8) { nodeNeighborCosts[4] = float.PositiveInfinity; nodeNeighborCosts[5] = float.PositiveInfinity; } }
                    // The bottom edge closes slot 3, plus slots 6 and 7. On corners, both edge
                    // rules apply.
                    if (y == rect.Bottom - 1) { nodeNeighborCosts[3] = float.PositiveInfinity; if (costs.Width == 8) { nodeNeighborCosts[6] = float.PositiveInfinity; nodeNeighborCosts[7] = float.PositiveInfinity; } }

                    // Save the neighbor costs
                    for (int i = 0; i < costs.Width; i++)
                    {
                        // Writes go at offsets relative to rect, so the copy starts at (0, 0).
                        result[i, x - rect.Left, y - rect.Top] = nodeNeighborCosts[i];
                    }
                }
            }

            return result;
        }

        #endregion

        #region Cost Grid Tooling

        /// <summary>
        /// Resets all cost values in the given cost grid to +Infinity.
        /// </summary>
        /// <param name="costs">The cost grid to reset.</param>
        /// <param name="costValue">The value to reset all costs to. Defaults to +Infinity.</param>
        /// <exception cref="ArgumentNullException"><paramref name="costs"/> was null.</exception>
        public static void InitializeCosts(Fast3DArray<float> costs, float costValue = float.PositiveInfinity)
        {
            // The default of +Infinity closes every edge, so a cost grid that is only initialized
            // floods to all zeros.
            if(costs == null) { throw new ArgumentNullException(nameof(costs)); }

            // Every element of the backing array is written, regardless of the three dimensions.
            for(int i = 0; i < costs.InternalArray.Length; i++)
            {
                costs.InternalArray[i] = costValue;
            }
        }

        #endregion

        #region Supporting Methods

        /// <summary>
        /// Checks whether there is a valid (passable) grid cell at the specified point within a given sub-region rectangle.
        /// </summary>
        /// <param name="grid">The passability grid to test within.</param>
        /// <param name="node">The grid location.</param>
        /// <param name="rect">The sub-region of the <paramref name="grid"/> to test within.</param>
        /// <returns>True if the node is within <paramref name="rect"/> and is passable (true in <paramref name="grid"/>), or
        /// false if not.</returns>
        private static bool IsValidNode(Fast2DArray<bool> grid, IntVector2 node, IntRect rect)
        {
            // Right and Bottom are exclusive. A cell outside rect counts as blocked even when it
            // lies inside the grid.
            if(node.X < rect.Left || node.X >= rect.Right || node.Y < rect.Top || node.Y >= rect.Bottom)
            {
                return false;
            }

            // Only reached for in-rect cells, so the grid is read only inside rect.
            return grid[node.X, node.Y];
        }

        /// <summary>
        /// Checks whether there is any valid cost values in the cost grid at the specified location.
        /// </summary>
        /// <param name="costs">The cost grid to check.</param>
        /// <param name="x">The left-to-right column coordinate.</param>
        /// <param name="y">The top-to-bottom row coordinate.</param>
        /// <param name="firstLength">The length of the first cost grid dimension, used to test whether any directions can be moved in to the cost node.</param>
        /// <returns>True if any direction can be moved in, or false if not.</returns>
        /// <remarks>
        /// A given volumetric grid location must have at least 1 path out in order to be legally reachable, otherwise
        /// it is completely locked off and unreachable. To be valid, the result of this method must be true.
        /// </remarks>
        private static bool IsAnyCostSet(Fast3DArray<float> costs, int x, int y, int firstLength)
        {
            // Callers pass costs.Width, so all 4 or all 8 direction slots are tested.
            for (int i = 0; i < firstLength; i++)
            {
                // Any value other than +Infinity counts as a way out, NaN included.
                if (!float.IsPositiveInfinity(costs[i, x, y])) { return true; }
            }

            return false;
        }

        #endregion
    }
}
