namespace Ixmeno.Gui.Quick.WidgetModifiers;

/// <summary>
/// A setting for widgets of type TWidget, applied once to a newly created widget. Equal modifiers
/// (by Equals) let a widget be reused in the next frame; a changed one gets a new widget.
/// </summary>
public interface IQuickWidgetModifier<in TWidget> : IQuickWidgetModifier where TWidget : Widget
{
	void Apply(TWidget widget);
}
