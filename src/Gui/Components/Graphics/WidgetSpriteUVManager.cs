using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Graphics;

/// <summary>
/// While enabled, shows only the matching part of a sprite's texture when the sprite covers part of
/// a larger rect: a fill covering the left half of a bar shows the left half of the image, instead
/// of the whole image squeezed.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetSpriteUVManager : WidgetComponent
{
    readonly IRectProvider _partRectProvider;
    readonly IRectProvider _fullRectProvider;
    readonly GuiSprite _sprite;
    /// <summary>
    /// The sprite's UVs for the full rect, taken when the manager is enabled and given back when
    /// it is disabled.
    /// </summary>
    Rect _fullUVRect;
    bool p_enabled;

    public WidgetSpriteUVManager(IRectProvider partRectProvider, IRectProvider fullRectProvider, GuiSprite sprite, bool enabled)
    {
        if(partRectProvider == null)
            throw new ArgumentNullException(nameof(partRectProvider));
        if(fullRectProvider == null)
            throw new ArgumentNullException(nameof(fullRectProvider));
        if(sprite == null)
            throw new ArgumentNullException(nameof(sprite));
        _partRectProvider = partRectProvider;
        _fullRectProvider = fullRectProvider;
        _sprite = sprite;
        _partRectProvider.ScreenRectChanged += OnRectChanged;
        _fullRectProvider.ScreenRectChanged += OnRectChanged;
        Enabled = enabled;
    }

    [Serialize(Optional = true)]
    public bool Enabled
    {
        get => p_enabled;
        set
        {
            if(value != p_enabled)
            {
                p_enabled = value;
                if(value)
                {
                    _fullUVRect = _sprite.UVRect;
                    Refresh();
                }
                else
                    _sprite.UVRect = _fullUVRect;
            }
        }
    }

    public void CopySettingsFrom(WidgetSpriteUVManager other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        Enabled = other.Enabled;
    }

    void OnRectChanged(object? sender, RectEventArgs e)
    {
        if(p_enabled)
            Refresh();
    }

    void Refresh()
    {
        Rect full = _fullRectProvider.ScreenRect;
        Rect part = _partRectProvider.ScreenRect;
        if(full.Width <= 0 || full.Height <= 0)
            return;
        // The part's edges as fractions of the full rect pick the same fractions of the UV rect.
        float left = (part.Left - full.Left) / full.Width;
        float top = (part.Top - full.Top) / full.Height;
        float right = (part.Right - full.Left) / full.Width;
        float bottom = (part.Bottom - full.Top) / full.Height;
        _sprite.UVRect = Rect.FromEdges(
            _fullUVRect.X + _fullUVRect.Width * left,
            _fullUVRect.Y + _fullUVRect.Height * top,
            _fullUVRect.X + _fullUVRect.Width * right,
            _fullUVRect.Y + _fullUVRect.Height * bottom);
    }
}
