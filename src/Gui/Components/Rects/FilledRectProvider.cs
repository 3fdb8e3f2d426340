/*
 * Computes the part of another provider's rect that matches where a ranged value lies between its
 * minimum and maximum, and publishes it through an inner SimpleRectProvider whose events it
 * forwards. Refresh recomputes the part when the object is built, when the source rect, the value,
 * the minimum or the maximum changes, and when a fill mode is set to a new value.
 */
using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// The part of a rect that a ranged value fills: with range 0..1 and value 0.25, filled left to
/// right, the left quarter.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class FilledRectProvider : IRectProvider
{
    /// <summary>
    /// Holds the computed rect; the three public events are added to and removed from this
    /// provider, so subscribers are attached to it directly.
    /// </summary>
    readonly SimpleRectProvider _rect;
    readonly IRangedValueProvider<float> _valueProvider;
    HorizontalFillMode p_horizontalFillMode;
    VerticalFillMode p_verticalFillMode;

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

    public FilledRectProvider(IRectProvider rectProvider, IRangedValueProvider<float> valueProvider)
    {
        if(rectProvider == null)
            throw new ArgumentNullException(nameof(rectProvider));
        if(valueProvider == null)
            throw new ArgumentNullException(nameof(valueProvider));
        RectProvider = rectProvider;
        _valueProvider = valueProvider;
        // Created before the first Refresh, because Refresh writes its result here.
        _rect = new SimpleRectProvider(Rect.Zero, this);
        RectProvider.ScreenRectChanged += OnRectChanged;
        _valueProvider.ValueChanged += OnValueChanged;
        _valueProvider.MinValueChanged += OnValueChanged;
        _valueProvider.MaxValueChanged += OnValueChanged;
        // Computes the rect at once, so ScreenRect holds the filled part before any change event
        // arrives.
        Refresh();
    }

    /// <summary>
    /// The whole rect that is filled.
    /// </summary>
    public IRectProvider RectProvider { get; }

    [Serialize(Optional = true)]
    public HorizontalFillMode HorizontalFillMode
    {
        get => p_horizontalFillMode;
        set
        {
            if(value != p_horizontalFillMode)
            {
                p_horizontalFillMode = value;
                Refresh();
            }
        }
    }

    [Serialize(Optional = true)]
    public VerticalFillMode VerticalFillMode
    {
        get => p_verticalFillMode;
        set
        {
            if(value != p_verticalFillMode)
            {
                p_verticalFillMode = value;
                Refresh();
            }
        }
    }

    public Rect ScreenRect => _rect.ScreenRect;

    /// <summary>
    /// Copies only the two fill modes; the source rect and the value provider stay the ones given
    /// to the constructor.
    /// </summary>
    public void CopySettingsFrom(FilledRectProvider other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        HorizontalFillMode = other.HorizontalFillMode;
        VerticalFillMode = other.VerticalFillMode;
    }

    void OnRectChanged(object? sender, RectEventArgs e) => Refresh();
    void OnValueChanged(object? sender, ValueChangedEventArgs<float> e) => Refresh();

    void Refresh()
    {
        Rect full = RectProvider.ScreenRect;
        // Example: min 10, max 30 and value 15 give range 20 and fraction 0.25; a value of 40
        // clamps to 1 and a value of 5 clamps to 0.
        float range = _valueProvider.MaxValue - _valueProvider.MinValue;
        // An empty range counts as empty rather than dividing by zero.
        float fraction = range != 0 ? Mathx.Clamp((_valueProvider.Value - _valueProvider.MinValue) / range, 0, 1) : 0;
        // Starts as the full rect, so an axis whose mode is AlwaysFull, or any value that neither
        // switch handles, keeps its full extent.
        Rect filled = full;
        switch(p_horizontalFillMode)
        {
            case HorizontalFillMode.LeftToRight:
                filled.Width = full.Width * fraction;
                break;
            // Anchored at the right edge: full X 0, width 100 and fraction 0.25 give width 25 and
            // X 75.
            case HorizontalFillMode.RightToLeft:
                filled.Width = full.Width * fraction;
                filled.X = full.X + full.Width - filled.Width;
                break;
        }
        switch(p_verticalFillMode)
        {
            case VerticalFillMode.TopToBottom:
                filled.Height = full.Height * fraction;
                break;
            // Anchored at the bottom edge, the same way RightToLeft is anchored at the right.
            case VerticalFillMode.BottomToTop:
                filled.Height = full.Height * fraction;
                filled.Y = full.Y + full.Height - filled.Height;
                break;
        }
        // Every path that changes the source rect, the value or a mode ends here.
        _rect.ScreenRect = filled;
    }
}
