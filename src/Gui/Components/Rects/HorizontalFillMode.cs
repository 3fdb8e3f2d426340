namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// How a <see cref="FilledRectProvider"/> fills its rect horizontally.
/// </summary>
public enum HorizontalFillMode
{
    AlwaysFull,
    LeftToRight,
    RightToLeft
}
