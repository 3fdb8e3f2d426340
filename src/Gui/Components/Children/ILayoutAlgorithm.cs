using Ixmeno.Geometry;

namespace Ixmeno.Gui.Components.Children;

/// <summary>
/// Arranges children inside a client area. It works on sizes only, so the same arrangement gives
/// both where the children go and how much room they need.
/// </summary>
public interface ILayoutAlgorithm
{
    /// <summary>
    /// True when the algorithm sets its children's widths, so their auto width is not applied.
    /// </summary>
    bool SuppressChildAutoWidth { get; }
    bool SuppressChildAutoHeight { get; }

    /// <summary>
    /// Fills rects with where items of the given sizes go in a client area of the given size,
    /// with its top left at the origin, and returns the size the items need: the extent they
    /// cover, not counting space they are only stretched across.
    /// </summary>
    Vector2 Arrange(IReadOnlyList<Vector2> sizes, Vector2 clientSize, Vector2 widgetPadding, Rect[] rects);
}
