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
	/// mouse, so the widget and its children still get it.
	/// </summary>
	private sealed class Opener : WidgetComponent
	{
		private readonly ContextMenu _menu;

		public Opener(ContextMenu menu)
		{
			_menu = menu;
		}

		protected internal override bool OnMouseEntered(ref bool childReacted)
			=> OnMouseStayed(ref childReacted);

		protected internal override bool OnMouseStayed(ref bool childReacted)
		{
			if(Root != null && App.Mouse.RightButton.WasPressed)
				_menu.ShowNearCursor(Root);
			return false;
		}
	}
}
