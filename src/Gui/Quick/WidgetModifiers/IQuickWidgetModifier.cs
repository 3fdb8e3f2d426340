namespace Ixmeno.Gui.Quick.WidgetModifiers;

/// <summary>
/// A setting given to a declared widget. Pushed modifiers are kept under this untyped name and
/// given to each declared widget they fit.
/// </summary>
public interface IQuickWidgetModifier
{
}
