/*
 * Republishes another provider's rect with its position and size multiplied per axis by a scale,
 * through an inner SimpleRectProvider whose events name this object as sender. A change of the
 * source rect, of the source provider or of the scale recomputes the scaled rect. The inner
 * provider raises events only when that result differs from the last one.
 */
using Ixmeno.Geometry;

namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// Another provider's rect with its location and size multiplied by Scale, e.g. a window's pixel
/// bounds turned into UI units.
/// </summary>
public class ScaledRectProvider : IRectProvider
{
    readonly SimpleRectProvider _rect;
    IRectProvider p_rectProvider;
    Vector2 p_scale;

    public event EventHandler<RectEventArgs> ScreenRectChanged
    {
        add => _rect.ScreenRectChanged += value;
        remove => _rect.ScreenRectChanged -= value;
    }
    public event EventHandler<RectEventArgs> ScreenRectLocationChanged
    {
        add => _rect.ScreenRectLocationChanged += value;
        remove => _rect.ScreenRectLocationChanged -= value;
    }
    public event EventHandler<RectEventArgs> ScreenRectSizeChanged
    {
        add => _rect.ScreenRectSizeChanged += value;
        remove => _rect.ScreenRectSizeChanged -= value;
    }

    public ScaledRectProvider(IRectProvider rectProvider, Vector2 scale)
    {
        if(rectProvider == null)
            throw new ArgumentNullException(nameof(rectProvider));
        _rect = new SimpleRectProvider(Rect.Zero, this);
        p_scale = scale;
        // Goes through the setter so the source gets subscribed and the first scaled rect is
        // computed; _rect and p_scale must already be set by then.
        RectProvider = rectProvider;
    }

    public IRectProvider RectProvider
    {
        get => p_rectProvider;
        set
        {
            if(value == null)
                throw new ArgumentNullException(nameof(value));
            if(value != p_rectProvider)
            {
                // Unsubscribing the old source stops its later changes from overwriting the rect.
                if(p_rectProvider != null)
                    p_rectProvider.ScreenRectChanged -= OnSourceRectChanged;
                p_rectProvider = value;
                p_rectProvider.ScreenRectChanged += OnSourceRectChanged;
                Refresh();
            }
        }
    }

    public Vector2 Scale
    {
        get => p_scale;
        set
        {
            p_scale = value;
            Refresh();
        }
    }

    public Rect ScreenRect => _rect.ScreenRect;

    void OnSourceRectChanged(object? sender, RectEventArgs e) => Refresh();

    void Refresh()
    {
        Rect r = p_rectProvider.ScreenRect;
        // Source (10, 20, 100, 50) with scale (2, 0.5) gives (20, 10, 200, 25).
        _rect.ScreenRect = new Rect(r.X * p_scale.X, r.Y * p_scale.Y, r.Width * p_scale.X, r.Height * p_scale.Y);
    }
}
