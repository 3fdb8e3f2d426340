using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// The part of a scroll bar track on one side of the paddle; clicking it pages the value towards
/// that side. It covers whatever rect it is given.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ScrollBarPager : Button
{
    private readonly IRectProvider _rectProvider;

    public ScrollBarPager(ScrollBarPager copySettingsFrom, IRectProvider rectProvider) : base(null)
    {
        if (rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));
        _rectProvider = rectProvider;
        // Moving the pager, or its parent moving it, places it again.
        _rectProvider.ScreenRectChanged += OnRectChanged;
        ScreenRectChanged += OnRectChanged;
        Place();

        if (copySettingsFrom != null)
            CopySettingsFrom(copySettingsFrom);
    }

    private void OnRectChanged(object sender, RectEventArgs e) => Place();

    private void Place()
    {
        var target = _rectProvider.ScreenRect;
        if (target != ScreenRect)
            SetLocalRect(ScrollBarPaddle.ScreenToLocal(this, target), true, true);
    }
}
