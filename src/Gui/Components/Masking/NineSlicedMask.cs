/*
 * Gives the nine-slice's screen rect, widened by the nine-slice's bleed, as the mask rect while
 * this component is self active, and null otherwise. MaskChanged is raised when that rect changes
 * while self active, and whenever self activity switches on or off, since either switch turns the
 * mask rect to or from null.
 */
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Masking;

/// <summary>
/// Masks to the area a nine-slice is drawn over, while the mask is self active.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class NineSlicedMask : WidgetComponent, IMask
{
    readonly WidgetNineSlice _nineSlice;

    public event EventHandler<EventArgs>? MaskChanged;

    public NineSlicedMask(WidgetNineSlice nineSlice)
    {
        if(nineSlice == null)
            throw new ArgumentNullException(nameof(nineSlice));
        _nineSlice = nineSlice;
        _nineSlice.RectProvider.ScreenRectChanged += OnNineSliceRectChanged;
        SelfActivated += OnSelfActiveChanged;
        SelfDeactivated += OnSelfActiveChanged;
    }

    public Rect? MaskRect => SelfActive ? _nineSlice.Bleed.ExtendRect(_nineSlice.RectProvider.ScreenRect) : null;

    public void CopySettingsFrom(NineSlicedMask other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
    }

    void OnNineSliceRectChanged(object? sender, RectEventArgs e)
    {
        // While self inactive, MaskRect is null whatever the nine-slice's rect is, so a rect
        // change then leaves the mask as it is and is not reported.
        if(SelfActive)
            MaskChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Both activation and deactivation flip MaskRect between a rect and null, so each one is
    /// reported.
    /// </summary>
    void OnSelfActiveChanged(object? sender, EventArgs e) => MaskChanged?.Invoke(this, EventArgs.Empty);
}
