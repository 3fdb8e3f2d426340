/*
 * Carries a screen rectangle's new and old values to event handlers, and either value may be null.
 */
using Ixmeno.Geometry;

namespace Ixmeno.Gui.Components.Rects;

public class RectEventArgs : EventArgs
{
    public Rect? NewRect { get; }
    public Rect? OldRect { get; }

    public RectEventArgs(Rect? newRect, Rect? oldRect)
    {
        NewRect = newRect;
        OldRect = oldRect;
    }
}
