namespace Ixmeno.Gui.Quick.WidgetTypes;

/// <summary>
/// Makes the widgets of one kind of quick gui call. Widgets are reused only for the same type
/// object, so each kind of call has its own instance.
/// </summary>
public interface IQuickWidgetType<TWidget> where TWidget : Widget
{
	/// <summary>
	/// False for widgets shown above the gui (context menus), which are not put into the current
	/// layout.
	/// </summary>
	bool JoinsLayout { get; }

	TWidget CreateWidget();
}
