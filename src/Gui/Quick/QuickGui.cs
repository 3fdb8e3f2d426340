/*
 * Abstract base for the quick GUI that implements IQuickGui explicitly and forwards widget
 * declaration, retrieval, invalidation, layout and phase queries to protected abstract members. It
 * also owns a stack of widget modifiers that callers push and pop. Subclasses can read that stack
 * only by copying it into a list or by asking its count. Pops remove entries from the end, so
 * pushes and pops must nest.
 */
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Gui.Quick.WidgetTypes;
using Ixmeno.Gui.Quick.WidgetTypes.Parents;

namespace Ixmeno.Gui.Quick;

public abstract class QuickGui : IQuickGui
{
	/// <summary>
	/// Active modifiers in push order. Pops trim them from the end.
	/// </summary>
	private readonly List<IQuickWidgetModifier> _modifierStack = new();
	/// <summary>
	/// One popper is created in the constructor and returned by every PushLayout call.
	/// </summary>
	private readonly LayoutPopper _layoutPopper;
	
	public abstract IGuiRoot Root { get; }
	
	public abstract ILayoutAlgorithm LayoutAlgorithm { get; set; }

	protected QuickGui()
	{
		_layoutPopper = new LayoutPopper(this);
	}

	TWidget IQuickGui.DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, params IQuickWidgetModifier<TWidget>[] modifiers)
		=> DeclareWidget(widgetType, modifiers);
	bool IQuickGui.TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, [MaybeNullWhen(false)] out TWidget widget, params IQuickWidgetModifier<TWidget>[] modifiers)
		=> TryRetrieveWidget(widgetType, out widget, modifiers);
	void IQuickGui.InvalidateFutureRetrievals()
		=> InvalidateFutureRetrievals();
	LayoutPopper IQuickGui.PushLayout(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
	{
		PushLayout(children, dockedChildren);
		return _layoutPopper;
	}
	void IQuickGui.PopLayout()
		=> PopLayout();
	/// <summary>
	/// A null array pushes nothing and returns a popper with no GUI and count 0. An empty array
	/// also pushes nothing but returns a popper with count 0.
	/// </summary>
	public ModifiersPopper PushModifiers(params IQuickWidgetModifier[]? modifiers)
	{
		if(modifiers == null)
			return new ModifiersPopper(null, 0);

		foreach(var modifier in modifiers)
			_modifierStack.Add(modifier);
		return new ModifiersPopper(this, modifiers.Length);
	}
	void IQuickGui.PopModifiers(int count)
	{
		// Removes the last count entries. With stack [a, b, c] and count 2, only a remains. The
		// count must not exceed the stack size, or RemoveRange throws.
		if(count > 0)
			_modifierStack.RemoveRange(_modifierStack.Count - count, count);
	}
	/// <summary>
	/// These three overloads feed the abstract GetVariable. The initializer overload passes a
	/// default value, and the other two pass a null initializer.
	/// </summary>
	public QuickVar<T> GetVariable<T>(string variableName, Func<T> initializer) => GetVariable(variableName, initializer, default!);
	public QuickVar<T> GetVariable<T>(string variableName, T defaultValue) => GetVariable(variableName, null, defaultValue);
	public QuickVar<T> GetVariable<T>(string variableName) => GetVariable<T>(variableName, null, default!);
	
	
	public abstract void SetVariable<T>(string variableName, T value);

	QuickGuiPhase IQuickGui.Phase => GetPhase();
	protected abstract QuickGuiPhase GetPhase();
	protected abstract TWidget DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, params IQuickWidgetModifier<TWidget>[] modifiers) where TWidget : Widget;
	protected abstract bool TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, [MaybeNullWhen(false)] out TWidget widget, params IQuickWidgetModifier<TWidget>[] modifiers) where TWidget : Widget;
	protected abstract void InvalidateFutureRetrievals();
	protected abstract void PushLayout(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren);
	protected abstract void PopLayout();
	protected abstract QuickVar<T> GetVariable<T>(string variableName, Func<T>? initializer, T defaultValue);
	
	/// <summary>
	/// Copies the stack rather than exposing it, so subclasses cannot change it.
	/// </summary>
	protected void AddModifierStackToList(List<IQuickWidgetModifier> modifiers)
		=> modifiers.AddRange(_modifierStack);
	protected int GetModifierStackCount()
		=> _modifierStack.Count;
}
