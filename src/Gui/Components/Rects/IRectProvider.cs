using Ixmeno.Geometry;

namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// A rect in UI units that reports its changes. ScreenRectChanged is raised on any change, and the
/// location and size events only when that part changed.
/// </summary>
public interface IRectProvider
{
    Rect ScreenRect { get; }
    event EventHandler<RectEventArgs> ScreenRectChanged;
    event EventHandler<RectEventArgs> ScreenRectLocationChanged;
    event EventHandler<RectEventArgs> ScreenRectSizeChanged;
}
