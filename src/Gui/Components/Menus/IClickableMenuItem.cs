namespace Ixmeno.Gui.Components.Menus;

/// <summary>
/// A menu item whose click closes the menus it is in.
/// </summary>
public interface IClickableMenuItem
{
    /// <summary>
    /// Raised when a click on the item should close its menus.
    /// </summary>
    event EventHandler<EventArgs> MenuItemClicked;
}
