using Ixmeno.Gui.Components.Graphics;

namespace Ixmeno.Gui.Components.Menus;

/// <summary>
/// A menu item that can show an icon.
/// </summary>
public interface IMenuWithIcon
{
    WidgetSingleSprite IconSprite { get; }
}
