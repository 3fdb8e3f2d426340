/*
 * Computes a rect for each child at the child's own size, filling rows or columns from one of four
 * corners. Arrange lays everything out as if from the top left, then mirrors each rect across the
 * client area for the right or bottom corners. It returns the unmirrored block size: the longest
 * line by the summed line thicknesses with padding between them. Empty input yields a zero size
 * and writes no rects.
 */
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Children;

namespace Ixmeno.Gui.Layout;

/// <summary>
/// Places the children at their own sizes in lines starting from a corner: rows going across for
/// the horizontal directions, columns going down or up for the vertical ones. A line ends after
/// maxPerLine children, or, with wrap, before a child that would run past the client area.
/// </summary>
public class LayoutTileAlgorithm : ILayoutAlgorithm
{
    readonly LayoutDirection _direction;
    readonly bool _wrap;
    readonly int _maxPerLine;

    public LayoutTileAlgorithm(LayoutDirection direction, bool wrap, int maxPerLine)
    {
        _direction = direction;
        _wrap = wrap;
        _maxPerLine = maxPerLine;
    }

    public bool SuppressChildAutoWidth => false;

    public bool SuppressChildAutoHeight => false;

    public Vector2 Arrange(IReadOnlyList<Vector2> sizes, Vector2 clientSize, Vector2 widgetPadding, Rect[] rects)
    {
        bool horizontal = _direction == LayoutDirection.TopLeftHorizontal || _direction == LayoutDirection.TopRightHorizontal ||
                          _direction == LayoutDirection.BottomLeftHorizontal || _direction == LayoutDirection.BottomRightHorizontal;
        bool fromRight = _direction == LayoutDirection.TopRightHorizontal || _direction == LayoutDirection.TopRightVertical ||
                         _direction == LayoutDirection.BottomRightHorizontal || _direction == LayoutDirection.BottomRightVertical;
        bool fromBottom = _direction == LayoutDirection.BottomLeftHorizontal || _direction == LayoutDirection.BottomLeftVertical ||
                          _direction == LayoutDirection.BottomRightHorizontal || _direction == LayoutDirection.BottomRightVertical;
        float mainLimit = horizontal ? clientSize.X : clientSize.Y;
        float mainPadding = horizontal ? widgetPadding.X : widgetPadding.Y;
        float crossPadding = horizontal ? widgetPadding.Y : widgetPadding.X;

        // Worked out from the top left first, then mirrored for the other corners.
        float mainPosition = 0;
        float crossPosition = 0;
        float lineThickness = 0;
        float longestLine = 0;
        int inLine = 0;
        for(int i = 0; i < sizes.Count; i++)
        {
            Vector2 size = sizes[i];
            float main = horizontal ? size.X : size.Y;
            float cross = horizontal ? size.Y : size.X;
            // A line breaks only once it holds a child, so an oversized child still gets a line of
            // its own, and a maxPerLine of zero or less puts every child on its own line. Example:
            // limit 100, padding 10, widths 40: children go at 0 and 50, then 100 + 40 > 100
            // starts a new line.
            if(inLine > 0 && (inLine >= _maxPerLine || (_wrap && mainPosition + main > mainLimit)))
            {
                crossPosition += lineThickness + crossPadding;
                mainPosition = 0;
                lineThickness = 0;
                inLine = 0;
            }
            var rect = horizontal ? new Rect(mainPosition, crossPosition, size.X, size.Y) : new Rect(crossPosition, mainPosition, size.X, size.Y);
            // Mirroring keeps the order but flips the side: with a client width of 100, a 40-wide
            // rect at X 0 moves to X 60.
            if(fromRight)
                rect.X = clientSize.X - rect.X - rect.Width;
            if(fromBottom)
                rect.Y = clientSize.Y - rect.Y - rect.Height;
            rects[i] = rect;
            mainPosition += main;
            // Measured before the padding is added, so the trailing gap of a line does not count
            // toward its length.
            longestLine = Mathx.Max(longestLine, mainPosition);
            mainPosition += mainPadding;
            lineThickness = Mathx.Max(lineThickness, cross);
            inLine++;
        }
        // crossPosition holds the start of the last line, so adding that line's thickness gives
        // the total, with no padding after it.
        float crossTotal = crossPosition + lineThickness;
        return horizontal ? new Vector2(longestLine, crossTotal) : new Vector2(crossTotal, longestLine);
    }

    public enum LayoutDirection
    {
        TopLeftHorizontal,
        TopLeftVertical,
        TopRightHorizontal,
        TopRightVertical,
        BottomLeftHorizontal,
        BottomLeftVertical,
        BottomRightHorizontal,
        BottomRightVertical
    }
}
