/*
 * Sizes and shows up to two scroll bars from the bounds of some contents and the size of a view
 * rect. Changes to bars, providers, show modes, contents bounds or view size never touch the bars
 * at once; they raise flags and queue one-time pre-input-or-draw callbacks. A contents-bounds
 * recheck, queued ahead of the refresh, compares rounded bounds and requests a refresh only for a
 * significant change. The refresh runs in two steps: first it resets bar visibility to the state
 * the Always mode would give, then it fits ranges, paddle and page size. Whenever a bar's
 * visibility flipped, it queues its second step again. The scroll methods move bar values
 * directly, and ScrollTo and CenterOn build on them.
 */
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;
using Vector2 = Ixmeno.Geometry.Vector2;

namespace Ixmeno.Gui.Components.ScrollBars;

[ReflectiveSerialization(Explicit = true)]
public class WidgetScrollBarController : WidgetComponent
{
    /// <summary>
    /// True from SetNeedsRefresh until a second-step pass finishes with no visibility change. It
    /// blocks duplicate refresh callbacks and makes a pending bounds recheck redundant.
    /// </summary>
    private bool _needsRefresh;
    /// <summary>
    /// Set when a recheck is queued and cleared when it runs, so a burst of bounds notifications
    /// queues one callback.
    /// </summary>
    private bool _needsContentsBoundsRecheck;

    /// <summary>
    /// Last rounded contents bounds, which always include the origin. A recheck compares against
    /// it, and each second refresh step overwrites it.
    /// </summary>
    private Rect _contentsBounds;

    private ScrollBar? p_horizontalScrollBar;
    private ScrollBar? p_verticalScrollBar;

    private IContentsBoundsProvider p_contentsBoundsProvider;
    private IRectProvider p_viewRectProvider;

    private ScrollBarShowMode p_showHorizontal;
    private ScrollBarShowMode p_showVertical;

    public event EventHandler<EventArgs>? ScrollBarsRefreshed;

    public ScrollBar? HorizontalScrollBar
    {
        get => p_horizontalScrollBar;
        set
        {
            if (value != p_horizontalScrollBar)
            {
                p_horizontalScrollBar = value;

                if (p_horizontalScrollBar is not null)
                {
                    // When inactive, OnComponentActivated applies the interval from Root.UIScale
                    // instead.
                    if (IsActive)
                    {
                        // Take care of ui scaling
                        p_horizontalScrollBar.Interval = 1.0f / Root.UIScale;
                    }

                    // Only assigning a bar triggers a refresh. Clearing one leaves the detached
                    // bar in its last state.
                    SetNeedsRefresh();
                }
            }
        }
    }
    public ScrollBar? VerticalScrollBar
    {
        get => p_verticalScrollBar;
        set
        {
            if (value != p_verticalScrollBar)
            {
                p_verticalScrollBar = value;

                if (p_verticalScrollBar is not null)
                {
                    if (IsActive)
                    {
                        // Take care of ui scaling
                        p_verticalScrollBar.Interval = 1.0f / Root.UIScale;
                    }

                    SetNeedsRefresh();
                }
            }
        }
    }
    public IContentsBoundsProvider ContentsBoundsProvider
    {
        get => p_contentsBoundsProvider;
        [MemberNotNull(nameof(p_contentsBoundsProvider))]
        set
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            if (value != p_contentsBoundsProvider)
            {
                // The field is null only on the first assignment, from the constructor.
                if (p_contentsBoundsProvider != null)
                    Events.WeakEventHandler.Unsubscribe<IContentsBoundsProvider, EventArgs>(p_contentsBoundsProvider, nameof(p_contentsBoundsProvider.ContentsBoundsPotentiallyChanged), OnContentsBoundsPotentiallyChanged);
                p_contentsBoundsProvider = value;
                // Subscribed whether or not the component is active. Notifications arriving while
                // inactive just queue rechecks.
                Events.WeakEventHandler.Subscribe<IContentsBoundsProvider, EventArgs>(p_contentsBoundsProvider, nameof(p_contentsBoundsProvider.ContentsBoundsPotentiallyChanged), OnContentsBoundsPotentiallyChanged);

                SetNeedsRefresh();
            }
        }
    }
    public IRectProvider ViewRectProvider
    {
        get => p_viewRectProvider;
        [MemberNotNull(nameof(p_viewRectProvider))]
        set
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            if (value != p_viewRectProvider)
            {
                if (p_viewRectProvider != null)
                    Events.WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_viewRectProvider, nameof(p_viewRectProvider.ScreenRectSizeChanged), OnViewSizeChanged);
                p_viewRectProvider = value;
                // Only size changes are listened to, because moving the view without resizing it
                // does not change any bar range.
                Events.WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_viewRectProvider, nameof(p_viewRectProvider.ScreenRectSizeChanged), OnViewSizeChanged);

                SetNeedsRefresh();
            }
        }
    }

    /// <summary> Configure when the horizontal scrollbar is shown. </summary>
    [Serialize(Optional = true)]
    public ScrollBarShowMode ShowHorizontal
    {
        get => p_showHorizontal;
        set
        {
            if (value != p_showHorizontal)
            {
                p_showHorizontal = value;
                SetNeedsRefresh();
            }
        }
    }
    /// <summary> Configure when the vertical scrollbar is shown. </summary>
    [Serialize(Optional = true)]
    public ScrollBarShowMode ShowVertical
    {
        get => p_showVertical;
        set
        {
            if (value != p_showVertical)
            {
                p_showVertical = value;
                SetNeedsRefresh();
            }
        }
    }

    public WidgetScrollBarController(ScrollBar? horizontalScrollBar, ScrollBar? verticalScrollBar,
                                     IContentsBoundsProvider contentsBoundsProvider, IRectProvider viewRectProvider)
    {
        if (contentsBoundsProvider == null) throw new ArgumentNullException(nameof(contentsBoundsProvider));
        if (viewRectProvider == null) throw new ArgumentNullException(nameof(viewRectProvider));

        HorizontalScrollBar = horizontalScrollBar;
        VerticalScrollBar = verticalScrollBar;
        ContentsBoundsProvider = contentsBoundsProvider;
        ViewRectProvider = viewRectProvider;
    }

    /// <summary>
    /// Copies only the show modes. Bars and providers stay as they are.
    /// </summary>
    public void CopySettingsFrom(WidgetScrollBarController other)
    {
        base.CopySettingsFrom(other);

        ShowHorizontal = other.ShowHorizontal;
        ShowVertical = other.ShowVertical;
    }

    /// <summary> Scroll horizontally by a specified amount. </summary>
    /// <remarks>
    /// You should take care not to call this method whenever the HorizontalScrollBar property is null!
    /// </remarks>
    public void ScrollHorizontal(float amount, float maxDelta = float.MaxValue, bool clampToScrollbars = true)
    {
        // Positive amounts move toward MaxValue, and zero or negative amounts toward MinValue.
        // maxDelta caps the step. Example: amount -30, maxDelta 10, value 5, MinValue 0 gives
        // delta 10; the clamped result is max(-5, 0) = 0, while the unclamped result is -5.
        if (HorizontalScrollBar == null) throw new InvalidOperationException("Cannot scroll horizontally when there is no horizontal scroll bar.");

        if (amount > 0)
        {
            float delta = Mathx.Min(amount, maxDelta);
            if (clampToScrollbars)
                HorizontalScrollBar.Value = Mathx.Min(HorizontalScrollBar.Value + delta, HorizontalScrollBar.MaxValue);
            else
                HorizontalScrollBar.Value += delta;
        }
        else
        {
            float delta = Mathx.Min(-amount, maxDelta);
            if (clampToScrollbars)
                HorizontalScrollBar.Value = Mathx.Max(HorizontalScrollBar.Value - delta, HorizontalScrollBar.MinValue);
            else
                HorizontalScrollBar.Value -= delta;
        }
    }
    /// <summary> Scroll vertically by a specified amount. </summary>
    /// <remarks>
    /// You should take care not to call this method whenever the VerticalScrollBar property is null!
    /// </remarks>
    public void ScrollVertical(float amount, float maxDelta = float.MaxValue, bool clampToScrollbars = true)
    {
        // Same stepping and clamping as ScrollHorizontal, applied to the vertical bar.
        if (VerticalScrollBar == null) throw new InvalidOperationException("Cannot scroll vertically when there is no vertical scroll bar.");

        if (amount > 0)
        {
            float delta = Mathx.Min(amount, maxDelta);
            if (clampToScrollbars)
                VerticalScrollBar.Value = Mathx.Min(VerticalScrollBar.Value + delta, VerticalScrollBar.MaxValue);
            else
                VerticalScrollBar.Value += delta;
        }
        else
        {
            float delta = Mathx.Min(-amount, maxDelta);
            if (clampToScrollbars)
                VerticalScrollBar.Value = Mathx.Max(VerticalScrollBar.Value - delta, VerticalScrollBar.MinValue);
            else
                VerticalScrollBar.Value -= delta;
        }
    }

    /// <summary> Scroll in both axes enough to get a specified rectangle into view </summary>
    /// <remarks>
    /// If the scrollbar is null on a particular axis, that axis will not scroll.
    /// </remarks>
    public void ScrollTo(Rect target, float maxDeltaX = float.MaxValue, float maxDeltaY = float.MaxValue)
    {
        // Only edges that fall outside the view are moved, and by the smallest amount. Example:
        // view top 100, bottom 300 and a target spanning 50 to 120 scrolls vertically by -50.
        Rect viewRect = ViewRectProvider.ScreenRect;

        if (VerticalScrollBar is not null)
        {
            // The top and left checks come first. A target taller or wider than the view is
            // therefore aligned by its top or left edge, and clamping is turned off so the full
            // delta is applied.
            if (viewRect.Top > target.Top)
                ScrollVertical(target.Top - viewRect.Top, maxDeltaY, false);
            else if (viewRect.Bottom < target.Bottom)
                ScrollVertical(target.Bottom - viewRect.Bottom, maxDeltaY, false);
        }
        if (HorizontalScrollBar is not null)
        {
            if (viewRect.Left > target.Left)
                ScrollHorizontal(target.Left - viewRect.Left, maxDeltaX, false);
            else if (viewRect.Right < target.Right)
                ScrollHorizontal(target.Right - viewRect.Right, maxDeltaX, false);
        }
    }

    /// <summary> Scroll in both axes enough to get a specified rectangle to be centered in view. </summary>
    /// <remarks>
    /// If the scrollbar is null on a particular axis, that axis will not scroll.
    /// </remarks>
    public void CenterOn(Rect target, float maxDeltaX = float.MaxValue, float maxDeltaY = float.MaxValue)
    {
        // Example: view center Y 200 and target center Y 350 scroll vertically by +150, capped by
        // maxDeltaY.
        Vector2 viewCenter = ViewRectProvider.ScreenRect.Center;
        Vector2 targetCenter = target.Center;

        if (VerticalScrollBar is not null)
            ScrollVertical(targetCenter.Y - viewCenter.Y, maxDeltaY, clampToScrollbars: false);
        if (HorizontalScrollBar is not null)
            ScrollHorizontal(targetCenter.X - viewCenter.X, maxDeltaX, clampToScrollbars: false);

        // Unlike ScrollTo, this queues a refresh. The refresh's second step clamps the values of
        // bars whose contents overflow and of bars set to Never.
        SetNeedsRefresh();
    }


    protected override void OnComponentActivated()
    {
        // Applies the current scale to any bars that were assigned while the component was
        // inactive.
        OnUIScaleChanged(Root.UIScale);
    }

    protected internal override void OnUIScaleChanged(float newScale)
    {
        // The interval is the reciprocal of the UI scale, e.g. scale 2 gives 0.5.
        if (VerticalScrollBar is not null)
            VerticalScrollBar.Interval = 1.0f / newScale;
        if (HorizontalScrollBar is not null)
            HorizontalScrollBar.Interval = 1.0f / newScale;
    }

    private void OnContentsBoundsPotentiallyChanged(object? sender, EventArgs e) => SetNeedsContentsBoundsRecheck();
    private void SetNeedsContentsBoundsRecheck()
    {
        // Nothing is queued while a refresh is pending, because the second refresh step rereads
        // the bounds anyway.
        if (!_needsContentsBoundsRecheck && !_needsRefresh)
        {
            _needsContentsBoundsRecheck = true;
            AddOneTimePreGuiInputOrDrawCallback(OnContentsBoundsRecheck, excludeOnGuiInput: true, 300); // Right before refresh
        }
    }
    private void OnContentsBoundsRecheck()
    {
        if (_needsContentsBoundsRecheck)
        {
            // A refresh requested between queuing and running this callback makes the comparison
            // unnecessary.
            if (!_needsRefresh)
            {
                var newBounds = GetCurrentContentsBounds();
                // The stored bounds change only when IsSignificantChange reports a change;
                // otherwise the old bounds remain the reference.
                if (IsSignificantChange(_contentsBounds, newBounds))
                {
                    _contentsBounds = newBounds;
                    SetNeedsRefresh();
                }
            }

            // Cleared in every case, so the next notification can queue a new recheck.
            _needsContentsBoundsRecheck = false;
        }
    }

    private void OnViewSizeChanged(object? sender, RectEventArgs e)
    {
        // Either rect may be null, so nullable sizes are passed on for the comparison.
        if (IsSignificantChange(e.OldRect?.Size, e.NewRect?.Size))
            SetNeedsRefresh();
    }
    private void SetNeedsRefresh()
    {
        if (!_needsRefresh)
        {
            _needsRefresh = true;
            // Only one refresh is ever pending. Further requests do nothing until the second step
            // clears the flag.
            AddOneTimePreGuiInputOrDrawCallback(OnRefreshStep1, excludeOnGuiInput: true, 400);
        }
    }
    private void OnRefreshStep1()
    {
        // Bars that were shown only because of overflow are hidden first, so the second step
        // starts from the Always state. The second step runs as a later callback, after this
        // visibility change.
        if (HorizontalScrollBar is not null)
        {
            HorizontalScrollBar.SelfActive = ShowHorizontal == ScrollBarShowMode.Always;
        }
        if (VerticalScrollBar is not null)
        {
            VerticalScrollBar.SelfActive = ShowVertical == ScrollBarShowMode.Always;
        }

        AddOneTimePreGuiInputOrDrawCallback(OnRefreshStep2, excludeOnGuiInput: true, 400);
    }
    private void OnRefreshStep2()
    {
        // Every refresh rereads the bounds, so _contentsBounds is updated here whatever the last
        // recheck stored.
        _contentsBounds = GetCurrentContentsBounds();
        Vector2 view = ViewRectProvider.ScreenRect.Size;
        // Rounded up so a fractional view does not create a sliver of scrolling. Example: view
        // width 99.6 with contents right 100 becomes 100, so there is no overflow.
        view.X = Mathx.Ceiling(view.X);
        view.Y = Mathx.Ceiling(view.Y);

        bool repass = false;

        // Bars set to Never skip visibility handling and take the else-if branch below.
        if (HorizontalScrollBar is not null && ShowHorizontal != ScrollBarShowMode.Never)
        {
            bool wasSelfActivePrior = HorizontalScrollBar.SelfActive;
            // Overflow means the contents reach left of the origin or past the view width.
            // Example: contents 0 to 250 in a view 200 wide give MinValue 0, MaxValue 50, and
            // paddle and page size 200.
            if (_contentsBounds.Left < 0 || _contentsBounds.Right > view.X)
            {
                HorizontalScrollBar.MinValue = Mathx.Min(_contentsBounds.Left, 0);
                HorizontalScrollBar.MaxValue = Mathx.Max(_contentsBounds.Right - view.X, 0);
                HorizontalScrollBar.ClampValue();
                HorizontalScrollBar.Paddle.RectController.PaddleValueSize = view.X;
                HorizontalScrollBar.PageSize = view.X;

                HorizontalScrollBar.SelfInputActive = true;
                HorizontalScrollBar.SelfActive = true;
            }
            else if (ShowHorizontal == ScrollBarShowMode.Always)
            {
                // Always mode without overflow shows a fixed empty range and turns the bar's input
                // off.
                HorizontalScrollBar.MinValue = 0.0f;
                HorizontalScrollBar.MaxValue = 0.0f;
                HorizontalScrollBar.Value = 0.0f;
                HorizontalScrollBar.Paddle.RectController.PaddleValueSize = 1.0f;

                HorizontalScrollBar.SelfInputActive = false;
                HorizontalScrollBar.SelfActive = true;
            }
            else
            {
                // Any other mode hides the bar and zeroes its range and value.
                HorizontalScrollBar.MinValue = 0.0f;
                HorizontalScrollBar.MaxValue = 0.0f;
                HorizontalScrollBar.Value = 0.0f;

                HorizontalScrollBar.SelfActive = false;
            }

            // A bar appearing or disappearing can change the view rect, so the second step is
            // queued again instead of finishing. It repeats until a pass flips no visibility.
            if (HorizontalScrollBar.SelfActive != wasSelfActivePrior)
                repass = true;
        }
        else if (HorizontalScrollBar is not null)
        {
            // A bar that is never shown is still scrolled, e.g. to a single-line field's caret, so
            // its value is kept within the contents and shorter contents scroll back.
            HorizontalScrollBar.MinValue = Mathx.Min(_contentsBounds.Left, 0);
            HorizontalScrollBar.MaxValue = Mathx.Max(_contentsBounds.Right - view.X, 0);
            HorizontalScrollBar.ClampValue();
        }
        if (VerticalScrollBar is not null && ShowVertical != ScrollBarShowMode.Never)
        {
            bool wasSelfActivePrior = VerticalScrollBar.SelfActive;
            if (_contentsBounds.Top < 0 || _contentsBounds.Bottom > view.Y)
            {
                VerticalScrollBar.MinValue = Mathx.Min(_contentsBounds.Top, 0);
                VerticalScrollBar.MaxValue = Mathx.Max(_contentsBounds.Bottom - view.Y, 0);
                VerticalScrollBar.ClampValue();
                VerticalScrollBar.Paddle.RectController.PaddleValueSize = view.Y;
                VerticalScrollBar.PageSize = view.Y;

                VerticalScrollBar.SelfInputActive = true;
                VerticalScrollBar.SelfActive = true;
            }
            else if (ShowVertical == ScrollBarShowMode.Always)
            {
                VerticalScrollBar.MinValue = 0.0f;
                VerticalScrollBar.MaxValue = 0.0f;
                VerticalScrollBar.Value = 0.0f;
                VerticalScrollBar.Paddle.RectController.PaddleValueSize = 1.0f;

                VerticalScrollBar.SelfInputActive = false;
                VerticalScrollBar.SelfActive = true;
            }
            else
            {
                VerticalScrollBar.MinValue = 0.0f;
                VerticalScrollBar.MaxValue = 0.0f;
                VerticalScrollBar.Value = 0.0f;

                VerticalScrollBar.SelfActive = false;
            }

            if (VerticalScrollBar.SelfActive != wasSelfActivePrior)
                repass = true;
        }
        else if (VerticalScrollBar is not null)
        {
            // Same as the horizontal Never case: the range follows the contents and the value is
            // clamped, while visibility is left alone.
            VerticalScrollBar.MinValue = Mathx.Min(_contentsBounds.Top, 0);
            VerticalScrollBar.MaxValue = Mathx.Max(_contentsBounds.Bottom - view.Y, 0);
            VerticalScrollBar.ClampValue();
        }

        if (repass)
        {
            AddOneTimePreGuiInputOrDrawCallback(OnRefreshStep2, excludeOnGuiInput: true, 400);
        }
        else
        {
            // The refresh ends only here. Requests made during the repeated passes were absorbed
            // by the flag, and this pass already used the current bounds and view.
            _needsRefresh = false;

            // Raised once per completed refresh, not once per pass.
            ScrollBarsRefreshed?.Invoke(this, EventArgs.Empty);
        }
    }

    private Rect GetCurrentContentsBounds()
    {
        // Example: bounds (5,3) to (120.4,80.6) are widened to include the origin and rounded,
        // giving (0,0) to (120,81).
        var bounds = ContentsBoundsProvider.ContentsBounds;

        // The bounds must include (0, 0)
        bounds = Rect.BoundRects(bounds, Rect.Zero);

        // Round to integers.
        bounds = Rect.FromEdges(Mathx.Round(bounds.Left), Mathx.Round(bounds.Top), Mathx.Round(bounds.Right), Mathx.Round(bounds.Bottom));

        return bounds;
    }
}
