/*
 * Stacks the children along the chosen direction, each at its own length, and stretches each one
 * across the full client width (vertical) or height (horizontal). It returns the size the content
 * needs. The reversed directions measure positions from the far edge. Child auto width or height
 * is suppressed on the stretched axis.
 */
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Children;

namespace Ixmeno.Gui.Layout;

/// <summary>
/// Stacks the children one after another, each at its own height (or width), and stretches them
/// across the whole client area: top to bottom gives full-width rows.
/// </summary>
public class LayoutStretchAlgorithm : ILayoutAlgorithm
{
    readonly LayoutDirection _direction;

    public LayoutStretchAlgorithm(LayoutDirection direction) => _direction = direction;

    bool IsVertical => _direction == LayoutDirection.TopToBottom || _direction == LayoutDirection.BottomToTop;

    public bool SuppressChildAutoWidth => IsVertical;

    public bool SuppressChildAutoHeight => !IsVertical;

    public Vector2 Arrange(IReadOnlyList<Vector2> sizes, Vector2 clientSize, Vector2 widgetPadding, Rect[] rects)
    {
        bool vertical = IsVertical;
        // Running offset from the starting edge; each child adds its length plus one padding.
        float position = 0;
        float across = 0;
        for(int i = 0; i < sizes.Count; i++)
        {
            Vector2 size = sizes[i];
            if(vertical)
            {
                // BottomToTop counts from the bottom edge: with client height 100, position 0 and
                // child height 20, the first child sits at y 80.
                float y = _direction == LayoutDirection.TopToBottom ? position : clientSize.Y - position - size.Y;
                rects[i] = new Rect(0, y, clientSize.X, size.Y);
                position += size.Y + widgetPadding.Y;
                // The returned cross size is the widest child's own width, not the stretched
                // client width.
                across = Mathx.Max(across, size.X);
            }
            else
            {
                float x = _direction == LayoutDirection.LeftToRight ? position : clientSize.X - position - size.X;
                rects[i] = new Rect(x, 0, size.X, clientSize.Y);
                position += size.X + widgetPadding.X;
                across = Mathx.Max(across, size.Y);
            }
        }
        // The padding follows every child but the last.
        float along = sizes.Count > 0 ? position - (vertical ? widgetPadding.Y : widgetPadding.X) : 0;
        return vertical ? new Vector2(across, along) : new Vector2(along, across);
    }

    public enum LayoutDirection
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }
}
