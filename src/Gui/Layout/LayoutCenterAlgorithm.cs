using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Children;

namespace Ixmeno.Gui.Layout;

/// <summary>
/// Places the children at their own sizes in a row (or column) centred across the client area,
/// with each child centred within the row. Along the row they go to the middle or to one side, as
/// the arrangement says; with wrap, a row that would run past the client area continues in a
/// further row, and the rows are centred together.
/// </summary>
public class LayoutCenterAlgorithm : ILayoutAlgorithm
{
    readonly LayoutArrangement _arrangement;
    readonly bool _wrap;

    public LayoutCenterAlgorithm(LayoutArrangement arrangement, bool wrap)
    {
        _arrangement = arrangement;
        _wrap = wrap;
    }

    public bool SuppressChildAutoWidth => false;

    public bool SuppressChildAutoHeight => false;

    public Vector2 Arrange(IReadOnlyList<Vector2> sizes, Vector2 clientSize, Vector2 widgetPadding, Rect[] rects)
    {
        bool horizontal = _arrangement == LayoutArrangement.MiddleByRow || _arrangement == LayoutArrangement.Left || _arrangement == LayoutArrangement.Right;
        float mainLimit = horizontal ? clientSize.X : clientSize.Y;
        float crossLimit = horizontal ? clientSize.Y : clientSize.X;
        float mainPadding = horizontal ? widgetPadding.X : widgetPadding.Y;
        float crossPadding = horizontal ? widgetPadding.Y : widgetPadding.X;

        // First split the children into lines.
        var lines = new List<(int start, int count, float length, float thickness)>();
        int lineStart = 0;
        float length = 0;
        float thickness = 0;
        for(int i = 0; i < sizes.Count; i++)
        {
            float main = horizontal ? sizes[i].X : sizes[i].Y;
            float cross = horizontal ? sizes[i].Y : sizes[i].X;
            if(_wrap && i > lineStart && length + mainPadding + main > mainLimit)
            {
                lines.Add((lineStart, i - lineStart, length, thickness));
                lineStart = i;
                length = 0;
                thickness = 0;
            }
            length += (i > lineStart ? mainPadding : 0) + main;
            thickness = Mathx.Max(thickness, cross);
        }
        if(sizes.Count > lineStart)
            lines.Add((lineStart, sizes.Count - lineStart, length, thickness));

        float block = 0;
        float longestLine = 0;
        foreach(var line in lines)
        {
            block += line.thickness;
            longestLine = Mathx.Max(longestLine, line.length);
        }
        if(lines.Count > 0)
            block += crossPadding * (lines.Count - 1);

        // Then place each line: the block of lines centred across, each line aligned along.
        float crossPosition = (crossLimit - block) / 2;
        foreach(var line in lines)
        {
            float mainPosition = _arrangement switch
            {
                LayoutArrangement.Left or LayoutArrangement.Top => 0,
                LayoutArrangement.Right or LayoutArrangement.Bottom => mainLimit - line.length,
                _ => (mainLimit - line.length) / 2
            };
            for(int i = line.start; i < line.start + line.count; i++)
            {
                Vector2 size = sizes[i];
                float main = horizontal ? size.X : size.Y;
                float cross = horizontal ? size.Y : size.X;
                float crossOffset = crossPosition + (line.thickness - cross) / 2;
                rects[i] = horizontal ? new Rect(mainPosition, crossOffset, size.X, size.Y) : new Rect(crossOffset, mainPosition, size.X, size.Y);
                mainPosition += main + mainPadding;
            }
            crossPosition += line.thickness + crossPadding;
        }
        return horizontal ? new Vector2(longestLine, block) : new Vector2(block, longestLine);
    }

    public enum LayoutArrangement
    {
        /// <summary>
        /// Rows centred in both directions.
        /// </summary>
        MiddleByRow,
        /// <summary>
        /// Columns centred in both directions.
        /// </summary>
        MiddleByColumn,
        /// <summary>
        /// A row at the left edge, centred vertically.
        /// </summary>
        Left,
        Right,
        /// <summary>
        /// A column at the top edge, centred horizontally.
        /// </summary>
        Top,
        Bottom
    }
}
