using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.AutoSizing;

/// <summary>
/// Sizes its widget from a desired size provider on the axes set to Enable. The widget reads it
/// when it works out its rect; this component tells the widget when that result may change.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetAutoSize : WidgetComponent, IDesiredSizeProvider
{
    AutoSizeMode p_autoWidthMode;
    AutoSizeMode p_autoHeightMode;
    IDesiredSizeProvider? p_desiredSizeProvider;
    Vector2 p_anchor;
    float p_widthPadding;
    float p_maxWidth = float.MaxValue;
    Vector2 p_boundsLimit = new Vector2(float.MaxValue, float.MaxValue);

    public event EventHandler<EventArgs>? DesiredScreenWidthPotentiallyChanged;
    public event EventHandler<EventArgs>? DesiredScreenHeightPotentiallyChanged;

    [Serialize(Optional = true)]
    public AutoSizeMode AutoWidthMode
    {
        get => p_autoWidthMode;
        set
        {
            if(value != p_autoWidthMode)
            {
                p_autoWidthMode = value;
                Widget?.RefreshRects();
            }
        }
    }

    [Serialize(Optional = true)]
    public AutoSizeMode AutoHeightMode
    {
        get => p_autoHeightMode;
        set
        {
            if(value != p_autoHeightMode)
            {
                p_autoHeightMode = value;
                Widget?.RefreshRects();
            }
        }
    }

    public IDesiredSizeProvider? DesiredSizeProvider
    {
        get => p_desiredSizeProvider;
        set
        {
            if(value != p_desiredSizeProvider)
            {
                if(p_desiredSizeProvider != null)
                {
                    p_desiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= OnProviderWidthChanged;
                    p_desiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= OnProviderHeightChanged;
                }
                p_desiredSizeProvider = value;
                if(p_desiredSizeProvider != null)
                {
                    p_desiredSizeProvider.DesiredScreenWidthPotentiallyChanged += OnProviderWidthChanged;
                    p_desiredSizeProvider.DesiredScreenHeightPotentiallyChanged += OnProviderHeightChanged;
                }
                DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
                DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
                if(p_autoWidthMode == AutoSizeMode.Enable || p_autoHeightMode == AutoSizeMode.Enable)
                    Widget?.RefreshRects();
            }
        }
    }

    /// <summary>
    /// The point, as a fraction of the widget's size, that stays in place when the auto size
    /// changes: (0, 0) grows right and down, (0.5, 0.5) grows evenly around the centre.
    /// </summary>
    [Serialize(Optional = true)]
    public Vector2 Anchor
    {
        get => p_anchor;
        set
        {
            if(value != p_anchor)
            {
                p_anchor = value;
                Widget?.RefreshRects();
            }
        }
    }

    /// <summary>
    /// Leaves the widget out when its parent works out the desired size of its children.
    /// </summary>
    [Serialize(Optional = true)]
    public bool IgnoreForParentAutoSize { get; set; }

    /// <summary>
    /// Added to the provider's desired width.
    /// </summary>
    [Serialize(Optional = true)]
    public float WidthPadding
    {
        get => p_widthPadding;
        set
        {
            if(value != p_widthPadding)
            {
                p_widthPadding = value;
                OnProviderWidthChanged(null, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The desired width never exceeds this.
    /// </summary>
    [Serialize(Optional = true)]
    public float MaxWidth
    {
        get => p_maxWidth;
        set
        {
            if(value != p_maxWidth)
            {
                p_maxWidth = value;
                OnProviderWidthChanged(null, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Set by a rect controller that keeps the widget within its bounds; the desired size never
    /// exceeds it.
    /// </summary>
    internal Vector2 BoundsLimit
    {
        get => p_boundsLimit;
        set
        {
            if(value != p_boundsLimit)
            {
                p_boundsLimit = value;
                OnProviderWidthChanged(null, EventArgs.Empty);
                OnProviderHeightChanged(null, EventArgs.Empty);
            }
        }
    }

    public float DesiredScreenWidth => Mathx.Min(Mathx.Min((p_desiredSizeProvider?.DesiredScreenWidth ?? 0) + p_widthPadding, p_maxWidth), p_boundsLimit.X);

    public float DesiredScreenHeight => Mathx.Min(p_desiredSizeProvider?.DesiredScreenHeight ?? 0, p_boundsLimit.Y);

    /// <summary>
    /// Copies the modes and limits; the desired size provider belongs to the widget's own parts
    /// and is not copied.
    /// </summary>
    public void CopySettingsFrom(WidgetAutoSize other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        AutoWidthMode = other.AutoWidthMode;
        AutoHeightMode = other.AutoHeightMode;
        Anchor = other.Anchor;
        IgnoreForParentAutoSize = other.IgnoreForParentAutoSize;
        WidthPadding = other.WidthPadding;
        MaxWidth = other.MaxWidth;
    }

    void OnProviderWidthChanged(object? sender, EventArgs e)
    {
        DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        if(p_autoWidthMode == AutoSizeMode.Enable)
            Widget?.RefreshRects();
    }

    void OnProviderHeightChanged(object? sender, EventArgs e)
    {
        DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        if(p_autoHeightMode == AutoSizeMode.Enable)
            Widget?.RefreshRects();
    }
}
