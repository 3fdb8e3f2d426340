using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Status;
using Ixmeno.Gui.Components.ToolTips;

namespace Ixmeno.Gui.Components.Hierarchy;

/// <summary>
/// What a child widget sees of its parent: the rect it is placed in, the status it inherits and the
/// frame events it relays.
/// </summary>
public interface IWidgetParent : IChildRaiseable
{
    IRectProvider RectProvider { get; }
    IWidgetStatus WidgetStatus { get; }
    IFrameEvents FrameEvents { get; }
    /// <summary>
    /// The widget the parent belongs to, or null for a GUI root.
    /// </summary>
    Widget Widget { get; }
    IToolTipDisplay ToolTipDisplay { get; }

    /// <summary>
    /// True when the parent sets the child's width itself, so the child's auto width is not applied.
    /// </summary>
    bool SuppressChildAutoWidth(Widget widget);
    bool SuppressChildAutoHeight(Widget widget);
}
