using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Gui.Quick.WidgetTypes;

namespace Ixmeno.Gui.Quick;

/// <summary>
/// Menus for quick guis: the items declared inside the using block of a menu category or context
/// menu go into its menu.
/// </summary>
public static class MenuExtensions
{
	/// <summary>
	/// As tall as its text, so it shows in a top-to-bottom layout too.
	/// </summary>
	private static readonly QuickWidgetType<MenuCategory> MenuCategoryType = new(() =>
	{
		var category = new MenuCategory();
		category.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		return category;
	});
	/// <summary>
	/// Context menus are shown above the gui, so they are kept out of the layout.
	/// </summary>
	private static readonly QuickWidgetType<ContextMenu> ContextMenuType = new(() => new ContextMenu(), joinsLayout: false);
	private static readonly QuickWidgetType<MenuItem> MenuItemType = new(() => new MenuItem());
	private static readonly QuickWidgetType<MenuToggleItem> MenuCheckItemType = new(() => new MenuToggleItem(ToggleButton.Style.Check));
	private static readonly QuickWidgetType<MenuToggleItem> MenuRadioItemType = new(() => new MenuToggleItem(ToggleButton.Style.Radio));
	private static readonly QuickWidgetType<MenuSeparator> MenuSeparatorType = new(() => new MenuSeparator());

	/// <summary>
	/// A menu bar category; the items declared until the result is disposed go into its menu.
	/// </summary>
	public static IDisposable MenuCategory(this IQuickGui gui, string text, params IQuickWidgetModifier<MenuCategory>[] modifiers)
	{
		switch(gui.Phase)
		{
			case QuickGuiPhase.Declaration:
				var category = gui.DeclareWidget(MenuCategoryType, modifiers);
				category.Text = text;
				return gui.PushLayout(category.MenuBox.Children, category.MenuBox.DockedChildren);
			case QuickGuiPhase.Output:
				gui.TryRetrieveWidget(MenuCategoryType, out var retrievedCategory, modifiers);
				// Pushed also when the category is not retrieved, so the pops stay balanced.
				return gui.PushLayout(retrievedCategory?.MenuBox.Children!, retrievedCategory?.MenuBox.DockedChildren!);
			default:
				throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
		}
	}

	/// <summary>
	/// A context menu; the items declared until the result is disposed go into it. Give the
	/// reference to a widget as a modifier to open the menu with a right click on that widget.
	/// </summary>
	public static IDisposable ContextMenu(this IQuickGui gui, out ContextMenuRef contextMenu)
	{
		switch(gui.Phase)
		{
			case QuickGuiPhase.Declaration:
				var menu = gui.DeclareWidget(ContextMenuType);
				contextMenu = new ContextMenuRef(menu);
				return gui.PushLayout(menu.Children, menu.DockedChildren);
			case QuickGuiPhase.Output:
				gui.TryRetrieveWidget(ContextMenuType, out var retrievedMenu);
				contextMenu = new ContextMenuRef(retrievedMenu);
				return gui.PushLayout(retrievedMenu?.Children!, retrievedMenu?.DockedChildren!);
			default:
				throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
		}
	}

	/// <summary>
	/// True in the Output phase of the frame in which the item was clicked.
	/// </summary>
	public static bool MenuItem(this IQuickGui gui, string text)
	{
		if(gui.Phase == QuickGuiPhase.Declaration)
		{
			gui.DeclareWidget(MenuItemType).Text = text;
			return false;
		}
		return gui.TryRetrieveWidget(MenuItemType, out var item) && item.WasClicked;
	}

	/// <summary>
	/// An item shown selected or not; true in the Output phase of the frame in which it was
	/// clicked. Check and Radio are the styles of menu toggle items.
	/// </summary>
	public static bool MenuToggleItem(this IQuickGui gui, ToggleButton.Style style, string text, bool selected)
	{
		var widgetType = style switch
		{
			ToggleButton.Style.Check => MenuCheckItemType,
			ToggleButton.Style.Radio => MenuRadioItemType,
			_ => throw new NotSupportedException($"Unknown mode '{style}'.")
		};
		if(gui.Phase == QuickGuiPhase.Declaration)
		{
			var item = gui.DeclareWidget(widgetType);
			item.Text = text;
			item.IsSelected = selected;
			return false;
		}
		return gui.TryRetrieveWidget(widgetType, out var retrievedItem) && retrievedItem.WasClicked;
	}

	public static void MenuSeparator(this IQuickGui gui)
	{
		if(gui.Phase == QuickGuiPhase.Declaration)
			gui.DeclareWidget(MenuSeparatorType);
		else
			gui.TryRetrieveWidget(MenuSeparatorType, out _);
	}
}
