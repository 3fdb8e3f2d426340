using System.Diagnostics.CodeAnalysis;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Gui.Quick.WidgetTypes;
using Ixmeno.Gui.Quick.WidgetTypes.Parents;

namespace Ixmeno.Gui.Quick;

/// <summary>
/// What the widget helpers need from an immediate-mode builder. The same calls are made in both
/// phases of a frame, so the widgets declared in the Declaration phase are retrieved in the same
/// order in the Output phase.
/// </summary>
public interface IQuickGui
{
	QuickGuiPhase Phase { get; }

	/// <summary>
	/// Declaration phase only: returns the widget for this call, reusing the one made for the same
	/// type and modifiers at this place in the last frame, or creating it.
	/// </summary>
	TWidget DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, params IQuickWidgetModifier<TWidget>[] modifiers) where TWidget : Widget;

	/// <summary>
	/// Output phase only: gets the widget declared by the matching call, or false once the calls
	/// no longer match the declared ones.
	/// </summary>
	bool TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, [MaybeNullWhen(false)] out TWidget widget, params IQuickWidgetModifier<TWidget>[] modifiers) where TWidget : Widget;

	/// <summary>
	/// Makes the retrievals after this one fail, for when a value read back changes what the
	/// callback goes on to declare.
	/// </summary>
	void InvalidateFutureRetrievals();

	/// <summary>
	/// Widgets declared until the matching pop go into these children (docked ones into
	/// dockedChildren).
	/// </summary>
	LayoutPopper PushLayout(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren);

	void PopLayout();

	/// <summary>
	/// Removes the last count pushed modifiers.
	/// </summary>
	void PopModifiers(int count);
}
