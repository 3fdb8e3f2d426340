using Ixmeno.Geometry;

namespace Ixmeno.Gui.Components;

/// <summary>
/// Gives the bounds of some contents, such as children or text, and says when they may have changed.
/// </summary>
public interface IContentsBoundsProvider
{
    Rect ContentsBounds { get; }
    event EventHandler<EventArgs> ContentsBoundsPotentiallyChanged;
}
