/*
 * Stores a width-by-height grid of booleans as a binary partition tree. Each node covers a
 * rectangle of cells and is either uniform, holding one value and no children, or mixed, holding
 * two children that halve its rectangle along its longer side. Reads walk down to the uniform node
 * covering a cell. Writes walk down the same way, adjust true and false counts on the way back up,
 * split a uniform node that stops being uniform and drop the children of a node that becomes
 * uniform. Each node also carries a world-space Rect built from the shared offset and scale, which
 * the shape queries use to prune whole subtrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixmeno.Performance;

namespace Ixmeno.Geometry.Containers2D
{
    /// <summary>
    /// Represents a binary space partition containing bool values.
    /// </summary>
    public partial class BoolGrid
    {
        /// <summary>
        /// Replaced wholesale only by Clear; every other write changes nodes in place.
        /// </summary>
        BoolGridNode _root;
        /// <summary>
        /// Cell bounds starting at (0, 0); the indexer checks each access against them before
        /// reaching the tree.
        /// </summary>
        readonly IntRect _region;
        /// <summary>
        /// Offset and scale map cell coordinates to world space and are kept so Clear can build a
        /// new root with the same mapping.
        /// </summary>
        readonly Vector2 _offset;
        readonly Vector2 _scale;

        /// <summary>
        /// Gets the value at the specified location in the grid.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <returns>The value at the specified location.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the specified coordinates are outside the grid.</exception>
        public bool this[int x, int y] {
            get {
                // Out-of-range coordinates must throw here, because a mixed node sends any point
                // outside its first child to its second child, so the tree alone would return a
                // value for a cell outside the grid.
                if (!_region.Contains(new IntVector2(x, y))) {
                    throw new ArgumentOutOfRangeException();
                }
                return _root.Get(x, y);
            }
            set {
                if (!_region.Contains(new IntVector2(x, y))) {
                    throw new ArgumentOutOfRangeException();
                }
                // Only ancestor nodes need the count differences, so the root discards them.
                _root.Set(x, y, value, out _, out _);
            }
        }

        /// <summary>
        /// Initializes the grid with the specified width, height, and offset.
        /// </summary>
        /// <param name="width">The width of the grid.</param>
        /// <param name="height">The height of the grid.</param>
        /// <param name="offset">The offset of the grid.</param>
        /// <param name="scale">The scale of the grid.</param>
        /// <param name="initValue">The initial value of each cell.</param>
        public BoolGrid(int width, int height, Vector2 offset, Vector2 scale, bool initValue) {
            // The whole grid starts as one uniform node, so construction takes the same work for
            // any size.
            _region = new IntRect(0, 0, width, height);
            _offset = offset;
            _scale = scale;
            _root = new BoolGridNode(_region, offset, scale, initValue);
        }

        /// <summary>
        /// Initializes the grid using the spceified data.
        /// </summary>
        /// <param name="initValues">The initial cell data.</param>
        /// <param name="offset">The spatial offset of the grid.</param>
        /// <param name="scale">The spacial scale.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="initValues"/> is null.</exception>
        public BoolGrid(Fast2DArray<bool> initValues, Vector2 offset, Vector2 scale) {
            if (initValues is null) {
                throw new ArgumentNullException(nameof(initValues));
            }
            // The array's width becomes the x extent and its height the y extent, matching the
            // values[x, y] indexing in CountTrue.
            _region = new IntRect(0, 0, initValues.Width, initValues.Height);
            _offset = offset;
            _scale = scale;
            // Builds the tree by recursively splitting only those regions that mix true and false
            // cells.
            _root = new BoolGridNode(_region, offset, scale, initValues);
        }

        /// <summary>
        /// Creates an array containing the boolean data for the grid.
        /// </summary>
        /// <returns>The boolean values for this grid.</returns>
        public Fast2DArray<bool> ToArray() {
            Fast2DArray<bool> boolArray = new Fast2DArray<bool>(_region.Width, _region.Height);
            CopyTo(0, 0, boolArray);
            return boolArray;
        }

        /// <summary>
        /// Copies the values to the specified array.
        /// </summary>
        public void CopyTo(int x, int y, Fast2DArray<bool> array) {
            if (array is null) {
                throw new ArgumentNullException(nameof(array));
            }
            // x and y are added to every cell's coordinates, so the array must span at least x +
            // width columns and y + height rows for each write to land inside it.
            _root.CopyTo(x, y, array);
        }

        public void Clear(bool value) {
            // Discards the existing tree for a single uniform node, so every cell reads value
            // afterwards.
            _root = new BoolGridNode(_region, _offset, _scale, value);
        }

        public bool IntersectsWith<TSearch>(TSearch search, bool cells) where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {
            // The root's world rectangle is tested first, so a shape that misses the grid returns
            // false without descending into nodes.
            return search.IntersectsWith(_root.Rect) && _root.IntersectsWith(search, cells);
        }

        public bool IsWithin<TSearch>(TSearch search, bool cells) 
            where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods 
        {
            //this algorithm is inefficient if it is empty or full.
            if (cells == true && _root.TrueCount == 0) {
                // With no cells of the requested value, nothing can lie outside the search, so the
                // result is true even for a shape that misses the grid.
                return true;
            }
            if (cells == false && _root.FalseCount == 0) {
                return true;
            }

            // Otherwise the shape must at least touch the grid's rectangle before the root checks
            // its cells.
            return search.IntersectsWith(_root.Rect) && _root.IsWithin(search, cells);
        }

        public IEnumerable<IntVector2> FindIntersectsWith<TSearch>(TSearch search, bool cells)
            where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {

            // A shape that misses the whole grid yields an empty sequence without visiting the
            // tree.
            if (search.IntersectsWith(_root.Rect)) {
                return _root.FindIntersectsWith(search, cells);
            }
            else {
                return Enumerable.Empty<IntVector2>();
            }
        }

        public IEnumerable<IntVector2> FindWithin<TSearch>(TSearch search, bool cells)
            where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {
            
            // Same pruning as FindIntersectsWith, applied before the root's containment search.
            if (search.IntersectsWith(_root.Rect)) {
                return _root.FindWithin(search, cells);
            }
            else {
                return Enumerable.Empty<IntVector2>();
            }
        }

        partial class BoolGridNode
        {
            /// <summary>
            /// Cell rectangle this node covers; the two child regions split it exactly as
            /// SplitRegion produces them.
            /// </summary>
            readonly IntRect _region;
            readonly Vector2 _offset;
            readonly Vector2 _scale;
            /// <summary>
            /// Null means mixed, with both children present. True or false means every cell in the
            /// region holds that value and both children are null.
            /// </summary>
            bool? _value;
            BoolGridNode? _leftOrTopNode;
            BoolGridNode? _rightOrBottomNode;
            readonly bool _isVertical;

            /// <summary>
            /// World-space rectangle of the region, computed once from offset and scale.
            /// </summary>
            public Rect Rect { get; }
            /// <summary>
            /// TrueCount plus FalseCount equals the region's area, and these counts decide when the
            /// node is uniform.
            /// </summary>
            public int TrueCount { get; private set; }
            public int FalseCount { get; private set; }

            /// <summary>
            /// Creates a uniform leaf whose count for the given value is the full area, with the
            /// other count zero.
            /// </summary>
            public BoolGridNode(IntRect region, Vector2 offset, Vector2 scale, bool value) {
                _region = region;
                _offset = offset;
                _scale = scale;
                Rect = GetRect(region);
                _value = value;
                if (value) {
                    TrueCount = region.Area;
                    FalseCount = 0;
                }
                else {
                    TrueCount = 0;
                    FalseCount = region.Area;
                }
            }
            public BoolGridNode(IntRect region, Vector2 offset, Vector2 scale, Fast2DArray<bool> values) {
                _region = region;
                _offset = offset;
                _scale = scale;
                Rect = GetRect(region);
                _isVertical = region.Height > region.Width;

                // Counting rescans the region at every level, so each cell is counted once at each
                // depth of the tree above it.
                TrueCount = CountTrue(region, values);
                FalseCount = region.Area - TrueCount;
                // A zero-area region gets TrueCount 0 and becomes a false leaf. A single cell is
                // always uniform, so the recursion stops at area 1 at the latest.
                if (TrueCount == 0) {
                    _value = false;
                }
                else if (FalseCount == 0) {
                    _value = true;
                }

                if (_value == null) {
                    // Both halves read the same array, using absolute coordinates into it.
                    SplitRegion(region, out IntRect leftOrTopRegion, out IntRect rightOrBottomRegion);
                    _leftOrTopNode = new BoolGridNode(leftOrTopRegion, offset, scale, values);
                    _rightOrBottomNode = new BoolGridNode(rightOrBottomRegion, offset, scale, values);
                }
                else {
                    _leftOrTopNode = null;
                    _rightOrBottomNode = null;
                }
            }

            public bool Get(int x, int y) {
                // Routes by the first child's region only; any point not in it goes to the second
                // child without a check.
                if (_value == null) {
                    if (_leftOrTopNode._region.Contains(new IntVector2(x, y))) {
                        return _leftOrTopNode.Get(x, y);
                    }
                    else {
                        return _rightOrBottomNode.Get(x, y);
                    }
                }
                else {
                    return (bool)_value;
                }
            }

            /// <summary>
            /// Writes value at (x, y) in this subtree and reports through trueDiff and falseDiff
            /// how the subtree's counts changed, so each ancestor can update its own counts as the
            /// call returns.
            /// </summary>
            public void Set(int x, int y, bool value, out int trueDiff, out int falseDiff) {
                // At a uniform node the diff is found here without recursing, and writing the
                // value it already holds gives zeros.
                if (_value == true) {
                    if (!value) {
                        trueDiff = -1;
                        falseDiff = +1;
                    }
                    else {
                        trueDiff = 0;
                        falseDiff = 0;
                    }
                }
                else if (_value == false) {
                    if (value) {
                        trueDiff = +1;
                        falseDiff = -1;
                    }
                    else {
                        trueDiff = 0;
                        falseDiff = 0;
                    }
                }
                else {
                    if (_leftOrTopNode._region.Contains(new IntVector2(x, y))) {
                        _leftOrTopNode.Set(x, y, value, out trueDiff, out falseDiff);
                    }
                    else {
                        _rightOrBottomNode.Set(x, y, value, out trueDiff, out falseDiff);
                    }
                }
                // Counts are updated after any child call, so the uniformity test below sees the
                // change.
                TrueCount += trueDiff;
                FalseCount += falseDiff;

                // Reclassifies the node: if all its cells now share one value it becomes a leaf,
                // even if it had children.
                if (TrueCount == 0) {
                    _value = false;
                }
                else if (FalseCount == 0) {
                    _value = true;
                }
                else {
                    _value = null;
                }

                if (_value == null) {
                    // A node that was uniform and just turned mixed has no children yet and must
                    // be split.
                    if (_leftOrTopNode is null) {
                        bool newNodeValue;
                        // newNodeValue recovers the value the node held before this write, since
                        // exactly one cell changed. With one true and one false cell the old value
                        // was !value. Otherwise a TrueCount of 1 means the node was all false and
                        // one cell became true, so the halves start false; if not, FalseCount is 1
                        // and they start true. Example: a 4-cell false leaf with one cell set true
                        // has TrueCount 1 and FalseCount 3, so both halves start false.
                        if (TrueCount == 1 && FalseCount == 1) {
                            newNodeValue = !value;
                        }
                        else {
                            newNodeValue = TrueCount != 1;
                        }
                        SplitRegion(_region, out IntRect leftOrTopRegion, out IntRect rightOrBottomRegion);
                        _leftOrTopNode = new BoolGridNode(leftOrTopRegion, _offset, _scale, newNodeValue);
                        _rightOrBottomNode = new BoolGridNode(rightOrBottomRegion, _offset, _scale, newNodeValue);
                        // Only the written cell differs from the old value, so only it is flipped
                        // in the child that holds it; that child splits the same way, down to
                        // single cells if needed.
                        if (_leftOrTopNode._region.Contains(new IntVector2(x, y))) {
                            _leftOrTopNode.Set(x, y, !newNodeValue, out _, out _);
                        }
                        else {
                            _rightOrBottomNode.Set(x, y, !newNodeValue, out _, out _);
                        }
                    }
                }
                else {
                    // Dropping the children merges the subtree once all its cells agree, for
                    // example after the last differing cell is set back.
                    _leftOrTopNode = null;
                    _rightOrBottomNode = null;
                }
            }

            /// <summary>
            /// Only uniform leaves write cells and the leaves partition the grid, so each cell is
            /// written exactly once, shifted by (x, y).
            /// </summary>
            public void CopyTo(int x, int y, Fast2DArray<bool> array) {
                if (_value == null) {
                    _leftOrTopNode!.CopyTo(x, y, array);
                    _rightOrBottomNode!.CopyTo(x, y, array);
                }
                else {
                    for (int i = _region.Top; i < _region.Bottom; i++) {
                        for (int j = _region.Left; j < _region.Right; j++) {
                            // Indexed as [column, row], the same order as values[x, y] in
                            // CountTrue.
                            array[j + x, i + y] = (bool)_value;
                        }
                    }
                }
            }

            /// <summary>
            /// Example: region at (2, 3) sized 4 by 1 with scale (0.5, 2) and offset (10, 0) gives
            /// a Rect at (11, 6) sized 2 by 2.
            /// </summary>
            Rect GetRect(IntRect region) {
                return new Rect(
                    region.X * _scale.X + _offset.X,
                    region.Y * _scale.Y + _offset.Y,
                    region.Width * _scale.X,
                    region.Height * _scale.Y
                    );
            }

            /// <summary>
            /// Converts a row boundary index into a world y coordinate; GetHorizontal does the same
            /// for a column boundary and x.
            /// </summary>
            float GetVertical(int split) {
                return split * _scale.Y + _offset.Y;
            }
            float GetHorizontal(int split) {
                return split * _scale.X + _offset.X;
            }
            /// <summary>
            /// Collects cells of region by halving it with the tree's split rule, where rect is the
            /// region's world rectangle. The upper half is skipped when search.IsBelow(splitY) is
            /// true and the lower half when IsAbove is true, with IsRightOf and IsLeftOf playing
            /// the same roles for column splits. A half the search contains returns all its cells
            /// at once, and the results are joined with Union, which drops duplicates and is
            /// evaluated lazily.
            /// </summary>
            IEnumerable<IntVector2> GetAllIntersecting<TSearch>(TSearch search, IntRect region, Rect rect)
                where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {
                
                if (region.Width == 0 || region.Height == 0) {
                    return Enumerable.Empty<IntVector2>();
                }
                if (search.Contains(rect)) {
                    return GetAll(region);
                }
                // A single cell reached here was not excluded by any split test above it, so it is
                // returned without its own intersection test.
                if (region.Area == 1) {
                    return Enumerable.Repeat(new IntVector2(region.X, region.Y), 1);
                }
                SplitRegion(region, out int split, out bool isSplitVertically);
                if (isSplitVertically) {
                    IEnumerable<IntVector2> intersecting = Enumerable.Empty<IntVector2>();
                    var splitY = GetVertical(split);
                    if (!search.IsBelow(splitY)) {
                        var region2 = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
                        // rect2 is cut at the split line, so the containment test at the next
                        // level covers only this half.
                        var rect2 = Rect.FromEdges(rect.Left, rect.Top, rect.Right, splitY);
                        intersecting = intersecting.Union(GetAllIntersecting(search, region2, rect2));
                    }
                    if (!search.IsAbove(splitY)) {
                        var region2 = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
                        var rect2 = Rect.FromEdges(rect.Left, splitY, rect.Right, rect.Bottom);
                        intersecting = intersecting.Union(GetAllIntersecting(search, region2, rect2));
                    }
                    return intersecting;
                }
                else {
                    IEnumerable<IntVector2> intersecting = Enumerable.Empty<IntVector2>();
                    var splitX = GetHorizontal(split);
                    if (!search.IsRightOf(splitX)) {
                        var region2 = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
                        var rect2 = Rect.FromEdges(rect.Left, rect.Top, splitX, rect.Bottom);
                        intersecting = intersecting.Union(GetAllIntersecting(search, region2, rect2));
                    }
                    if (!search.IsLeftOf(splitX)) {
                        var region2 = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
                        var rect2 = Rect.FromEdges(splitX, rect.Top, rect.Right, rect.Bottom);
                        intersecting = intersecting.Union(GetAllIntersecting(search, region2, rect2));
                    }
                    return intersecting;
                }
            }

            /// <summary>
            /// Same traversal as GetAllIntersecting, but cells come back only as part of a region
            /// the search contains; a single cell that is not contained yields nothing.
            /// </summary>
            IEnumerable<IntVector2> GetAllWithin<TSearch>(TSearch search, IntRect region, Rect rect)
                where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {
                
                if (region.Width == 0 || region.Height == 0) {
                    return Enumerable.Empty<IntVector2>();
                }
                if (search.Contains(rect)) {
                    return GetAll(region);
                }
                if (region.Area > 1) {
                    SplitRegion(region, out int split, out bool isSplitVertically);
                    if (isSplitVertically) {
                        IEnumerable<IntVector2> within = Enumerable.Empty<IntVector2>();
                        var splitY = GetVertical(split);
                        if (!search.IsBelow(splitY)) {
                            var region2 = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
                            var rect2 = Rect.FromEdges(rect.Left, rect.Top, rect.Right, splitY);
                            within = within.Union(GetAllWithin(search, region2, rect2));
                        }
                        if (!search.IsAbove(splitY)) {
                            var region2 = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
                            var rect2 = Rect.FromEdges(rect.Left, splitY, rect.Right, rect.Bottom);
                            within = within.Union(GetAllWithin(search, region2, rect2));
                        }
                        return within;
                    }
                    else {
                        IEnumerable<IntVector2> within = Enumerable.Empty<IntVector2>();
                        var splitX = GetHorizontal(split);
                        if (!search.IsRightOf(splitX)) {
                            var region2 = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
                            var rect2 = Rect.FromEdges(rect.Left, rect.Top, splitX, rect.Bottom);
                            within = within.Union(GetAllWithin(search, region2, rect2));
                        }
                        if (!search.IsLeftOf(splitX)) {
                            var region2 = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
                            var rect2 = Rect.FromEdges(splitX, rect.Top, rect.Right, rect.Bottom);
                            within = within.Union(GetAllWithin(search, region2, rect2));
                        }
                        return within;
                    }
                }
                else {
                    return Enumerable.Empty<IntVector2>();
                }
            }

            /// <summary>
            /// Enumerates a region row by row, left to right, and yields nothing for zero width or
            /// height.
            /// </summary>
            static IEnumerable<IntVector2> GetAll(IntRect region) {
                for (int y = region.Top; y < region.Bottom; y++) {
                    for (int x = region.Left; x < region.Right; x++) {
                        yield return new IntVector2(x, y);
                    }
                }
            }

            /// <summary>
            /// Splits rows when the region is taller than wide and columns otherwise, so a square
            /// splits by columns. Example: X 2 and Width 5 give split 4, with halves spanning
            /// columns 2 to 3 and 4 to 6.
            /// </summary>
            static void SplitRegion(IntRect region, out int split, out bool isSplitVertically) {
                if (region.Height > region.Width) {
                    isSplitVertically = true;
                    split = region.Y + region.Height / 2;
                }
                else {
                    isSplitVertically = false;
                    split = region.X + region.Width / 2;
                }
            }
            /// <summary>
            /// Gives the same halves as the index variant: the first gets the rounded-down half and
            /// the second the rest, so Height 5 gives 2 and 3 rows. Mixed regions have at least two
            /// cells, so the split side is at least 2 long and neither half is empty.
            /// </summary>
            static void SplitRegion(IntRect region, out IntRect leftOrTopRegion, out IntRect rightOrBottomRegion) {
                if (region.Height > region.Width) {
                    leftOrTopRegion = new(
                        region.Left,
                        region.Top,
                        region.Width,
                        region.Height / 2
                        );
                    rightOrBottomRegion = new(
                        region.Left,
                        region.Top + region.Height / 2,
                        region.Width,
                        region.Height - region.Height / 2
                        );
                }
                else {
                    leftOrTopRegion = new(
                        region.Left,
                        region.Top,
                        region.Width / 2,
                        region.Height
                        );
                    rightOrBottomRegion = new(
                        region.Left + region.Width / 2,
                        region.Top,
                        region.Width - region.Width / 2,
                        region.Height
                        );
                }
            }
            /// <summary>
            /// Counts true cells inside region only, reading values[x, y] with absolute
            /// coordinates.
            /// </summary>
            static int CountTrue(IntRect region, Fast2DArray<bool> values) {
                int count = 0;
                for (int y = region.Top; y < region.Bottom; y++) {
                    for (int x = region.Left; x < region.Right; x++) {
                        if (values[x, y]) {
                            count++;
                        }
                    }
                }
                return count;
            }
        }
    }
}
