using Ixmeno.Gui.Components.Rects;

namespace Ixmeno.Gui.Components.ToolTips;

/// <summary>
/// Something that offers a tooltip: its text, and its screen rect, beside which the tooltip is
/// placed.
/// </summary>
public interface IToolTipSource : IRectProvider
{
    string ToolTipText { get; }
}
