namespace Ixmeno.Gui.Components.Graphics;

/// <summary>
/// A widget that shows an image.
/// </summary>
public interface IImageWidget
{
    WidgetSingleSprite ImageSprite { get; }
}
