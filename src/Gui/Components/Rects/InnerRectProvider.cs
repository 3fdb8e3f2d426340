/*
 * Divides an outer rect into an inner rect of a set size and a remainder rect. The inner rect is
 * placed inside the outer rect after padding has been taken off, and the remainder is measured
 * from the unpadded outer rect. The inner rect is this provider's own ScreenRect, and
 * RemainderRectProvider exposes the remainder. Refresh recomputes both rects when the object is
 * built, when the outer rect changes and when a setting changes. The desired size is reported
 * separately: it adds the padded inner size to the desired size of the remainder's contents, or
 * takes the larger of the two.
 */
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Rects;

/// <summary>
/// Splits an outer rect into an inner rect of a set size, placed per InnerRectMode inside the
/// padded outer rect, and the remainder beside it. The provider itself gives the inner rect. Its
/// desired size is the inner rect with padding plus the remainder contents.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class InnerRectProvider : IRectProvider, IDesiredSizeProvider
{
    readonly IRectProvider _rectProvider;
    /// <summary>
    /// Holds the inner rect; the public rect events are added to and removed from it directly.
    /// </summary>
    readonly SimpleRectProvider _innerRect;
    /// <summary>
    /// Holds the remainder rect, handed out through RemainderRectProvider.
    /// </summary>
    readonly SimpleRectProvider _remainderRect;

    Borders p_borderPadding;
    Vector2 p_innerRectSize;
    InnerRectMode p_innerRectMode;
    bool p_clipInnerRect;
    IDesiredSizeProvider? p_remainderContentsDesiredSizeProvider;

    public event EventHandler<RectEventArgs> ScreenRectChanged
    {
        add => _innerRect.ScreenRectChanged += value;
        remove => _innerRect.ScreenRectChanged -= value;
    }
    public event EventHandler<RectEventArgs> ScreenRectLocationChanged
    {
        add => _innerRect.ScreenRectLocationChanged += value;
        remove => _innerRect.ScreenRectLocationChanged -= value;
    }
    public event EventHandler<RectEventArgs> ScreenRectSizeChanged
    {
        add => _innerRect.ScreenRectSizeChanged += value;
        remove => _innerRect.ScreenRectSizeChanged -= value;
    }
    public event EventHandler<EventArgs>? DesiredScreenWidthPotentiallyChanged;
    public event EventHandler<EventArgs>? DesiredScreenHeightPotentiallyChanged;

    public InnerRectProvider(IRectProvider rectProvider)
    {
        if(rectProvider == null)
            throw new ArgumentNullException(nameof(rectProvider));
        _rectProvider = rectProvider;
        _innerRect = new SimpleRectProvider(Rect.Zero, this);
        _remainderRect = new SimpleRectProvider(Rect.Zero, this);
        // Only the outer rect is watched here; the remainder contents affect only the desired
        // size, never the rect layout.
        _rectProvider.ScreenRectChanged += OnOuterRectChanged;
        Refresh();
    }

    [Serialize(Optional = true)]
    public Borders BorderPadding
    {
        get => p_borderPadding;
        set
        {
            if(value != p_borderPadding)
            {
                p_borderPadding = value;
                OnSettingChanged();
            }
        }
    }

    [Serialize(Optional = true)]
    public Vector2 InnerRectSize
    {
        get => p_innerRectSize;
        set
        {
            // Compared per component, so setting an equal size triggers no refresh and raises no
            // desired size events.
            if(value.X != p_innerRectSize.X || value.Y != p_innerRectSize.Y)
            {
                p_innerRectSize = value;
                OnSettingChanged();
            }
        }
    }

    [Serialize(Optional = true)]
    public InnerRectMode InnerRectMode
    {
        get => p_innerRectMode;
        set
        {
            if(value != p_innerRectMode)
            {
                p_innerRectMode = value;
                OnSettingChanged();
            }
        }
    }

    /// <summary>
    /// Cuts the inner rect down to the padded outer rect when it is larger.
    /// </summary>
    [Serialize(Optional = true)]
    public bool ClipInnerRect
    {
        get => p_clipInnerRect;
        set
        {
            if(value != p_clipInnerRect)
            {
                p_clipInnerRect = value;
                // Clipping changes only where the inner rect ends up, not the desired size, so
                // only Refresh runs and no desired size event is raised.
                Refresh();
            }
        }
    }

    /// <summary>
    /// The desired size of what is shown in the remainder, added to the inner rect's for this
    /// provider's desired size.
    /// </summary>
    public IDesiredSizeProvider? RemainderContentsDesiredSizeProvider
    {
        get => p_remainderContentsDesiredSizeProvider;
        set
        {
            if(value != p_remainderContentsDesiredSizeProvider)
            {
                // The old provider is unhooked before the new one is hooked, so only the current
                // provider can raise this provider's desired size events.
                if(p_remainderContentsDesiredSizeProvider != null)
                {
                    p_remainderContentsDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= OnRemainderWidthChanged;
                    p_remainderContentsDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= OnRemainderHeightChanged;
                }
                p_remainderContentsDesiredSizeProvider = value;
                if(p_remainderContentsDesiredSizeProvider != null)
                {
                    p_remainderContentsDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged += OnRemainderWidthChanged;
                    p_remainderContentsDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged += OnRemainderHeightChanged;
                }
                // Both axes are reported, because swapping the provider, to or from null (which
                // counts as 0), can change either part of the desired size. The rects are not
                // refreshed, since the remainder contents take no part in layout.
                OnRemainderWidthChanged(null, EventArgs.Empty);
                OnRemainderHeightChanged(null, EventArgs.Empty);
            }
        }
    }

    public IRectProvider RemainderRectProvider => _remainderRect;

    public Rect ScreenRect => _innerRect.ScreenRect;

    public float DesiredScreenWidth
    {
        get
        {
            float inner = p_innerRectSize.X + p_borderPadding.Left + p_borderPadding.Right;
            float remainder = p_remainderContentsDesiredSizeProvider?.DesiredScreenWidth ?? 0;
            // Side by side only when the inner rect sits at the left or right; otherwise the two
            // overlap or stack, and the wider one decides.
            if(p_innerRectMode == InnerRectMode.Left || p_innerRectMode == InnerRectMode.Right)
                return inner + remainder;
            // Example: size X 20 with left padding 2 and right padding 3 gives inner 25. With a
            // remainder of 60, Left or Right gives 85, and any other mode gives 60.
            return Mathx.Max(inner, remainder);
        }
    }

    public float DesiredScreenHeight
    {
        get
        {
            float inner = p_innerRectSize.Y + p_borderPadding.Top + p_borderPadding.Bottom;
            float remainder = p_remainderContentsDesiredSizeProvider?.DesiredScreenHeight ?? 0;
            // Mirrors the width: the heights are summed only when the inner rect sits at the top
            // or bottom.
            if(p_innerRectMode == InnerRectMode.Top || p_innerRectMode == InnerRectMode.Bottom)
                return inner + remainder;
            return Mathx.Max(inner, remainder);
        }
    }

    /// <summary>
    /// Copies four settings, but not RemainderContentsDesiredSizeProvider and not the outer
    /// provider. Each setter acts only when its value differs.
    /// </summary>
    public void CopySettingsFrom(InnerRectProvider other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        BorderPadding = other.BorderPadding;
        InnerRectSize = other.InnerRectSize;
        InnerRectMode = other.InnerRectMode;
        ClipInnerRect = other.ClipInnerRect;
    }

    /// <summary>
    /// Padding, inner size and mode can each move the inner rect and change the desired size, so
    /// the rects are recomputed and both desired size events are raised.
    /// </summary>
    void OnSettingChanged()
    {
        Refresh();
        DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
    }

    void OnOuterRectChanged(object? sender, RectEventArgs e) => Refresh();
    void OnRemainderWidthChanged(object? sender, EventArgs e) => DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
    void OnRemainderHeightChanged(object? sender, EventArgs e) => DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);

    void Refresh()
    {
        Rect outer = _rectProvider.ScreenRect;
        Rect padded = p_borderPadding.ShrinkRect(outer);
        Vector2 size = p_innerRectSize;
        // When the inner size is larger than the padded rect, this offset is negative, so the
        // centred rect overhangs both sides equally.
        float centerX = padded.X + (padded.Width - size.X) / 2;
        float centerY = padded.Y + (padded.Height - size.Y) / 2;
        Rect inner;
        Rect remainder;
        switch(p_innerRectMode)
        {
            case InnerRectMode.Left:
                inner = new Rect(padded.X, centerY, size.X, size.Y);
                // The remainder starts past the inner rect plus the right padding and keeps the
                // outer rect's full height. Example: an outer rect 0..100 wide, with padding 5 on
                // each side, is padded to 5..95; size X 20 puts the inner rect at 5..25 and the
                // remainder at 30..100.
                remainder = Rect.FromEdges(inner.Right + p_borderPadding.Right, outer.Top, outer.Right, outer.Bottom);
                break;
            case InnerRectMode.Right:
                inner = new Rect(padded.Right - size.X, centerY, size.X, size.Y);
                // Mirror of Left: the remainder runs from the outer left edge to the inner rect
                // minus the left padding.
                remainder = Rect.FromEdges(outer.Left, outer.Top, inner.Left - p_borderPadding.Left, outer.Bottom);
                break;
            case InnerRectMode.Top:
                inner = new Rect(centerX, padded.Y, size.X, size.Y);
                // Vertical counterpart of Left: the remainder lies below the inner rect plus the
                // bottom padding and keeps the outer rect's full width.
                remainder = Rect.FromEdges(outer.Left, inner.Bottom + p_borderPadding.Bottom, outer.Right, outer.Bottom);
                break;
            case InnerRectMode.Bottom:
                inner = new Rect(centerX, padded.Bottom - size.Y, size.X, size.Y);
                remainder = Rect.FromEdges(outer.Left, outer.Top, outer.Right, inner.Top - p_borderPadding.Top);
                break;
            case InnerRectMode.Center:
                inner = new Rect(centerX, centerY, size.X, size.Y);
                // The remainder is the whole outer rect, so the inner rect and the remainder
                // overlap.
                remainder = outer;
                break;
            // Fill, and any value not listed above, ignores InnerRectSize and takes the whole
            // padded rect.
            default:
                inner = padded;
                remainder = outer;
                break;
        }
        // Clipping is applied after placement and trims an overhanging inner rect to the padded
        // area. When FindIntersection gives null, the inner rect collapses to zero size at the
        // padded rect's top-left corner. The remainder was already computed from the unclipped
        // rect.
        if(p_clipInnerRect)
            inner = padded.FindIntersection(inner) ?? new Rect(padded.X, padded.Y, 0, 0);
        _innerRect.ScreenRect = inner;
        _remainderRect.ScreenRect = remainder;
    }
}
