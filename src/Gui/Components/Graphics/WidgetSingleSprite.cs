/*
 * Keeps one sprite's rect in step with its rect provider, scaled per ScaleMode. Refresh recomputes
 * the sprite rect whenever the outer rect, the scale mode or the natural size changes. The natural
 * size comes from CopySpriteFrom or CopySettingsFrom through SetSpriteSize, which also raises both
 * desired-size events so auto-sizing can ask again.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Graphics;

/// <summary>
/// Draws one sprite inside its rect provider's rect, scaled per ScaleMode. It wants the sprite's
/// natural size as its desired size.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetSingleSprite : WidgetComponent, IDesiredSizeProvider
{
    readonly IRectProvider _rectProvider;
    readonly SimpleRectProvider _spriteRect;
    readonly GuiSprite _sprite;
    /// <summary>
    /// The sprite's natural size, which is also the desired size. It stays zero until a sprite is
    /// copied in.
    /// </summary>
    Vector2 _spriteSize;
    SpriteScaleMode p_scaleMode;

    public event EventHandler<EventArgs>? DesiredScreenWidthPotentiallyChanged;
    public event EventHandler<EventArgs>? DesiredScreenHeightPotentiallyChanged;

    public WidgetSingleSprite(IRectProvider rectProvider)
    {
        if(rectProvider == null)
            throw new ArgumentNullException(nameof(rectProvider));
        _rectProvider = rectProvider;
        _spriteRect = new SimpleRectProvider(Rect.Zero);
        _sprite = new GuiSprite(_spriteRect);
        _renderNode.Add(_sprite.LeafNode);
        _rectProvider.ScreenRectChanged += OnRectChanged;
        // With no size yet, this first Refresh makes the sprite fill the provider's rect.
        Refresh();
    }

    [Serialize(Optional = true)]
    public SpriteScaleMode ScaleMode
    {
        get => p_scaleMode;
        set
        {
            if(value != p_scaleMode)
            {
                p_scaleMode = value;
                Refresh();
            }
        }
    }

    public float DesiredScreenWidth => _spriteSize.X;

    public float DesiredScreenHeight => _spriteSize.Y;

    /// <summary>
    /// Shows the sprite; null shows nothing.
    /// </summary>
    public void CopySpriteFrom(ISprite? sprite)
    {
        _sprite.CopyFrom(sprite);
        SetSpriteSize(sprite?.Size ?? Vector2.Zero);
    }

    public void CopySettingsFrom(WidgetSingleSprite other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        _sprite.CopySettingsFrom(other._sprite);
        SetSpriteSize(other._spriteSize);
        ScaleMode = other.ScaleMode;
    }

    void SetSpriteSize(Vector2 size)
    {
        _spriteSize = size;
        Refresh();
        // Both events are raised on every size set, even when the size is unchanged.
        DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
    }

    void OnRectChanged(object? sender, RectEventArgs e) => Refresh();

    void Refresh()
    {
        Rect rect = _rectProvider.ScreenRect;
        // Without a natural size there is no aspect to keep, so the sprite fills the rect.
        if(p_scaleMode == SpriteScaleMode.Stretch || _spriteSize.X <= 0 || _spriteSize.Y <= 0)
        {
            _spriteRect.ScreenRect = rect;
            return;
        }
        // For a 200x100 rect and a 50x50 sprite, scaleX is 4 and scaleY is 2. FillMaintainAspect
        // takes 4, giving a 200x200 sprite that overflows the rect by 50 at the top and bottom.
        // Any other mode takes 2, giving a 100x100 sprite with 50 spare on the left and right.
        float scaleX = rect.Width / _spriteSize.X;
        float scaleY = rect.Height / _spriteSize.Y;
        float scale = p_scaleMode == SpriteScaleMode.FillMaintainAspect ? Mathx.Max(scaleX, scaleY) : Mathx.Min(scaleX, scaleY);
        var size = new Vector2(_spriteSize.X * scale, _spriteSize.Y * scale);
        // The scaled sprite is centred on the rect, so any overflow or spare room splits evenly
        // between opposite sides.
        _spriteRect.ScreenRect = Rect.CenteredOn(rect.Center, size);
    }
}
