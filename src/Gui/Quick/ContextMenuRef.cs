using Ixmeno.Gui.Components;
using Ixmeno.Gui.Quick.WidgetModifiers;

namespace Ixmeno.Gui.Quick;

/// <summary>
/// The menu of a gui.ContextMenu call. Given to another widget as a modifier, it makes a right
/// click on that widget open the menu at the cursor.
/// </summary>
public sealed class ContextMenuRef : IQuickWidgetModifier<Widget>
{
	/// <summary>
	/// Null when the menu could not be retrieved; the reference then opens nothing.
	/// </summary>
	private readonly ContextMenu? _menu;

	internal ContextMenuRef(ContextMenu? menu)
	{
		_menu = menu;
	}

	public void Apply(Widget widget)
	{
		if(_menu != null)
			widget.Components.Add(new Opener(_menu));
	}

	/// <summary>
	/// References to the same menu are equal, so the widget they were given to is reused.
	/// </summary>
	public override bool Equals(object? obj)
		=> obj is ContextMenuRef other && other._menu == _menu;

	public override int GetHashCode()
		=> _menu?.GetHashCode() ?? 0;

	/// <summary>
	/// Opens the menu when the right button is pressed over the widget. It does not take the
	/// mouse, so the widget and its children still get it. Widgets get the mouse before what is in
	/// them, so when nested widgets have menus, the innermost one's is opened: each opener puts its
	/// menu in place of the one before, and the last one is opened once the frame's input is done.
	/// </summary>
	private sealed class Opener : WidgetComponent
	{
		private static readonly Dictionary<IGuiRoot, ContextMenu> PendingMenus = new();

		private readonly ContextMenu _menu;

		public Opener(ContextMenu menu)
		{
			_menu = menu;
		}

		protected internal override bool OnMouseEntered(ref bool childReacted)
			=> OnMouseStayed(ref childReacted);

		protected internal override bool OnMouseStayed(ref bool childReacted)
		{
			IGuiRoot? root = Root;
			if(root != null && App.Mouse.RightButton.WasPressed)
			{
				if(!PendingMenus.ContainsKey(root))
					root.OutputRetrievable += OpenPendingMenu;
				PendingMenus[root] = _menu;
			}
			return false;
		}

		private static void OpenPendingMenu(object? sender, EventArgs e)
		{
			var root = (IGuiRoot)sender!;
			root.OutputRetrievable -= OpenPendingMenu;
			if(PendingMenus.Remove(root, out var menu))
				menu.ShowNearCursor(root);
		}
	}
}
