using System.Collections.Generic;
using System.Linq;

namespace Ixmeno.Geometry.Containers2D
{
    public partial class BoolGrid
    {
        partial class BoolGridNode
        {
            /// <summary>
            /// True when a cell holding the given value touches the search. The caller has already
            /// found that the search meets this node's rect, so a uniform node answers by its value
            /// alone.
            /// </summary>
            public bool IntersectsWith<TSearch>(TSearch search, bool cells)
                where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {
                if (_value != null) {
                    return _value == cells;
                }
                return (search.IntersectsWith(_leftOrTopNode!.Rect) && _leftOrTopNode.IntersectsWith(search, cells))
                    || (search.IntersectsWith(_rightOrBottomNode!.Rect) && _rightOrBottomNode.IntersectsWith(search, cells));
            }

            /// <summary>
            /// True when every cell holding the given value lies inside the search; a node with none
            /// of them passes trivially.
            /// </summary>
            public bool IsWithin<TSearch>(TSearch search, bool cells)
                where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {
                if (_value != null) {
                    return _value != cells || search.Contains(Rect);
                }
                return _leftOrTopNode!.IsWithin(search, cells) && _rightOrBottomNode!.IsWithin(search, cells);
            }

            /// <summary>
            /// The cells holding the given value that touch the search, found per uniform leaf by
            /// GetAllIntersecting.
            /// </summary>
            public IEnumerable<IntVector2> FindIntersectsWith<TSearch>(TSearch search, bool cells)
                where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {
                if (_value != null) {
                    return _value == cells ? GetAllIntersecting(search, _region, Rect) : Enumerable.Empty<IntVector2>();
                }
                IEnumerable<IntVector2> found = Enumerable.Empty<IntVector2>();
                if (search.IntersectsWith(_leftOrTopNode!.Rect)) {
                    found = found.Concat(_leftOrTopNode.FindIntersectsWith(search, cells));
                }
                if (search.IntersectsWith(_rightOrBottomNode!.Rect)) {
                    found = found.Concat(_rightOrBottomNode.FindIntersectsWith(search, cells));
                }
                return found;
            }

            /// <summary>
            /// The cells holding the given value that lie wholly inside the search, found per uniform
            /// leaf by GetAllWithin.
            /// </summary>
            public IEnumerable<IntVector2> FindWithin<TSearch>(TSearch search, bool cells)
                where TSearch : IShapeMethods<Rect>, IShapeCardinalMethods {
                if (_value != null) {
                    return _value == cells ? GetAllWithin(search, _region, Rect) : Enumerable.Empty<IntVector2>();
                }
                IEnumerable<IntVector2> found = Enumerable.Empty<IntVector2>();
                if (search.IntersectsWith(_leftOrTopNode!.Rect)) {
                    found = found.Concat(_leftOrTopNode.FindWithin(search, cells));
                }
                if (search.IntersectsWith(_rightOrBottomNode!.Rect)) {
                    found = found.Concat(_rightOrBottomNode.FindWithin(search, cells));
                }
                return found;
            }
        }
    }
}
