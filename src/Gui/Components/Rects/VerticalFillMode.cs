namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// How a <see cref="FilledRectProvider"/> fills its rect vertically.
/// </summary>
public enum VerticalFillMode
{
    AlwaysFull,
    TopToBottom,
    BottomToTop
}
