using Ixmeno.Geometry;

namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// A rect provider holding a rect that is set from outside. Its events name the given sender, or
/// the provider itself when none is given.
/// </summary>
public class SimpleRectProvider : IRectProvider
{
    readonly object _sender;
    Rect p_screenRect;

    public event EventHandler<RectEventArgs>? ScreenRectChanged;
    public event EventHandler<RectEventArgs>? ScreenRectLocationChanged;
    public event EventHandler<RectEventArgs>? ScreenRectSizeChanged;

    public SimpleRectProvider(Rect screenRect, object? sender = null)
    {
        p_screenRect = screenRect;
        _sender = sender ?? this;
    }

    public Rect ScreenRect
    {
        get => p_screenRect;
        set
        {
            if(value != p_screenRect)
            {
                Rect oldRect = p_screenRect;
                p_screenRect = value;
                var args = new RectEventArgs(value, oldRect);
                ScreenRectChanged?.Invoke(_sender, args);
                if(value.X != oldRect.X || value.Y != oldRect.Y)
                    ScreenRectLocationChanged?.Invoke(_sender, args);
                if(value.Width != oldRect.Width || value.Height != oldRect.Height)
                    ScreenRectSizeChanged?.Invoke(_sender, args);
            }
        }
    }
}
