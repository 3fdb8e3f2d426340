using Ixmeno.Gui.Components;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A menu item that opens a submenu, its MenuBox, beside itself when clicked. A click on an item
/// of the submenu closes the menus above it too, and the submenu closes when the item is hidden.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class MenuSubCategory : MenuItem
{
    private static MenuSubCategory p_default;

    /// <summary>
    /// The default sub category: a menu item that stays open when clicked.
    /// </summary>
    public static new MenuSubCategory Default
    {
        get
        {
            if (p_default == null)
            {
                p_default = new MenuSubCategory(null);
                p_default.CopySettingsFrom(MenuItem.Default);
                p_default.CloseWhenClicked = false;
            }
            return p_default;
        }
        set => p_default = value;
    }

    /// <summary>
    /// The submenu.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public ContextMenu MenuBox { get; }

    public MenuSubCategory(MenuSubCategory copySettingsFrom) : base(null)
    {
        MenuBox = new ContextMenu();
        MenuBox.FocusController.MenuItemClicked += OnSubMenuItemClicked;
        // The submenu counts as part of this item for the parent menu's click-outside check.
        Components.Add(new ChainedMenuBox(MenuBox));
        Clicked += OnSubCategoryClicked;
        Deactivated += OnSubCategoryDeactivated;

        if (copySettingsFrom != null)
        {
            CopySettingsFrom(copySettingsFrom);
        }
    }

    public MenuSubCategory() : this(Default)
    {
    }

    public void CopySettingsFrom(MenuSubCategory other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
        {
            MenuBox.CopySettingsFrom(other.MenuBox);
        });
    }

    private void OnSubCategoryClicked(object sender, EventArgs e)
    {
        // The submenu's top-left corner goes to this item's top-right corner.
        MenuBox.ShowNear(Root, ScreenRect, Corner.TopLeft, Corner.TopRight);
    }

    private void OnSubCategoryDeactivated(object sender, EventArgs e) => MenuBox.FocusController.RelinquishFocus();

    /// <summary>
    /// A closing click in the submenu closes the menus above it too.
    /// </summary>
    private void OnSubMenuItemClicked(object sender, EventArgs e) => RaiseMenuItemClicked();

    /// <summary>
    /// Chains the submenu to the item.
    /// </summary>
    private class ChainedMenuBox : WidgetComponent
    {
        private readonly ContextMenu _menuBox;

        public ChainedMenuBox(ContextMenu menuBox) => _menuBox = menuBox;

        protected internal override IEnumerable<Widget> GetChainedWidgets()
        {
            yield return _menuBox;
        }
    }
}
