using System.Diagnostics.CodeAnalysis;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Gui.Quick.WidgetTypes;

namespace Ixmeno.Gui.Quick.Components;

/// <summary>
/// Runs a quick gui in the host box. While the component is active, the callback runs each frame
/// before input in the Declaration phase, which reuses the widgets of the last frame by type,
/// modifiers and order within their parent (and creates the missing ones), and again once the
/// root has handled the frame's input, in the Output phase, which reads the widgets back. Widgets
/// not declared in a frame are removed. The gui's variables last as long as the component.
/// </summary>
public class QuickWidgetManager : WidgetComponent
{
	private readonly QuickGuiCallback _callback;
	private readonly LayoutBox<Widget, Widget> _host;
	private readonly ManagerGui _gui;
	private readonly Dictionary<string, object> _variables = new();
	/// <summary>
	/// The widgets made for each parent, keyed by the parent's layout children.
	/// </summary>
	private readonly Dictionary<WidgetLayoutChildren<Widget>, Region> _regions = new();
	/// <summary>
	/// The widgets kept out of the layout, such as context menus.
	/// </summary>
	private readonly Region _floating = new(null, null);
	private readonly List<(WidgetLayoutChildren<Widget>? children, WidgetDockedChildren<Widget>? dockedChildren)> _layoutStack = new();
	/// <summary>
	/// This frame's declared widgets in declaration order, retrieved in the same order.
	/// </summary>
	private readonly List<Entry> _declared = new();
	private IGuiRoot? _hookedRoot;
	private QuickGuiPhase _phase;
	private bool _declaredThisFrame;
	private int _retrievalIndex;
	private bool _retrievalsInvalid;

	public QuickWidgetManager(QuickGuiCallback callback, LayoutBox<Widget, Widget> host)
	{
		_callback = callback;
		_host = host ?? throw new ArgumentNullException(nameof(host));
		_gui = new ManagerGui(this);
	}

	/// <summary>
	/// Copies the component settings; the callback and host stay this manager's own.
	/// </summary>
	public void CopySettingsFrom(QuickWidgetManager other)
	{
		if(other == null)
			throw new ArgumentNullException(nameof(other));
		base.CopySettingsFrom(other);
	}

	protected override void OnComponentAttached(Widget widget)
	{
		widget.BeforeFrameInput += OnBeforeFrameInput;
		widget.RootChanged += OnRootChanged;
		HookRoot(widget.Root);
	}

	protected override void OnComponentDetaching(Widget widget)
	{
		widget.BeforeFrameInput -= OnBeforeFrameInput;
		widget.RootChanged -= OnRootChanged;
		HookRoot(null);
	}

	/// <summary>
	/// The Output phase runs when the root says the frame's input is all handled, after the widgets'
	/// own after-input work (such as clicks on release).
	/// </summary>
	private void HookRoot(IGuiRoot? root)
	{
		if(_hookedRoot != null)
			_hookedRoot.OutputRetrievable -= OnOutputRetrievable;
		_hookedRoot = root;
		if(_hookedRoot != null)
			_hookedRoot.OutputRetrievable += OnOutputRetrievable;
	}

	private void OnRootChanged(object? sender, EventArgs e)
		=> HookRoot(Widget?.Root);

	private void OnBeforeFrameInput(object? sender, EventArgs e)
	{
		_declaredThisFrame = false;
		if(IsActive && _callback != null)
			RunPhase(QuickGuiPhase.Declaration);
	}

	private void OnOutputRetrievable(object? sender, EventArgs e)
	{
		// Output needs this frame's declarations to retrieve from.
		if(_declaredThisFrame && IsActive)
			RunPhase(QuickGuiPhase.Output);
	}

	private void RunPhase(QuickGuiPhase phase)
	{
		_phase = phase;
		_layoutStack.Clear();
		_retrievalIndex = 0;
		_retrievalsInvalid = false;
		if(phase == QuickGuiPhase.Declaration)
			_declared.Clear();
		PushLayout(_host.Children, _host.DockedChildren);
		try
		{
			_callback(_gui);
		}
		finally
		{
			// Pushes the callback left open do not carry over into the next phase.
			_gui.PopAllModifiers();
			_layoutStack.Clear();
			if(phase == QuickGuiPhase.Declaration)
			{
				RemoveUndeclaredWidgets();
				_declaredThisFrame = true;
			}
		}
	}

	private void PushLayout(WidgetLayoutChildren<Widget>? children, WidgetDockedChildren<Widget>? dockedChildren)
	{
		_layoutStack.Add((children, dockedChildren));
		if(_phase == QuickGuiPhase.Declaration && children != null)
		{
			if(!_regions.TryGetValue(children, out var region))
			{
				region = new Region(children, dockedChildren);
				_regions.Add(children, region);
			}
			region.Visited = true;
		}
	}

	private void PopLayout()
	{
		if(_layoutStack.Count == 0)
			throw new InvalidOperationException("There is no layout to pop.");
		_layoutStack.RemoveAt(_layoutStack.Count - 1);
	}

	private TWidget DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, IQuickWidgetModifier<TWidget>[]? modifiers) where TWidget : Widget
	{
		if(_phase != QuickGuiPhase.Declaration)
			throw new InvalidOperationException("Widgets are declared only in the Declaration phase.");
		if(widgetType == null)
			throw new ArgumentNullException(nameof(widgetType));
		IQuickWidgetModifier[] allModifiers = _gui.GetAllModifiers(modifiers);
		Region region = widgetType.JoinsLayout ? _regions[_layoutStack[^1].children!] : _floating;

		// The first matching widget from this place on is reused, and the ones skipped to reach
		// it are removed: they belonged to calls no longer made.
		int match = region.Cursor;
		while(match < region.Entries.Count && !Matches(region.Entries[match], widgetType, allModifiers))
			match++;
		Entry entry;
		if(match < region.Entries.Count)
		{
			region.RemoveRange(region.Cursor, match - region.Cursor);
			entry = region.Entries[region.Cursor];
		}
		else
		{
			// None matches, so a new widget goes in at this place.
			TWidget widget = widgetType.CreateWidget();
			bool docked = false;
			foreach(IQuickWidgetModifier modifier in allModifiers)
			{
				if(modifier is IQuickWidgetModifier<TWidget> typedModifier)
					typedModifier.Apply(widget);
				docked |= QuickWidgetModifiers.IsDock(modifier);
			}
			entry = new Entry(widgetType, widget, allModifiers, docked);
			region.Entries.Insert(region.Cursor, entry);
			if(widgetType.JoinsLayout)
				region.Place(entry);
		}
		region.Cursor++;
		_declared.Add(entry);
		return (TWidget)entry.Widget;
	}

	private bool TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, [MaybeNullWhen(false)] out TWidget widget, IQuickWidgetModifier<TWidget>[]? modifiers) where TWidget : Widget
	{
		if(_phase != QuickGuiPhase.Output)
			throw new InvalidOperationException("Widgets are retrieved only in the Output phase.");
		if(!_retrievalsInvalid && _retrievalIndex < _declared.Count)
		{
			Entry entry = _declared[_retrievalIndex];
			if(Matches(entry, widgetType, _gui.GetAllModifiers(modifiers)))
			{
				_retrievalIndex++;
				widget = (TWidget)entry.Widget;
				return true;
			}
		}
		// Once a call does not match the declared one, the calls after it no longer line up.
		_retrievalsInvalid = true;
		widget = null;
		return false;
	}

	private static bool Matches<TWidget>(Entry entry, IQuickWidgetType<TWidget> widgetType, IQuickWidgetModifier[] modifiers) where TWidget : Widget
		=> entry.WidgetType == widgetType && entry.Widget is TWidget && SameModifiers(entry.Modifiers, modifiers);

	private static bool SameModifiers(IQuickWidgetModifier[] a, IQuickWidgetModifier[] b)
	{
		if(a.Length != b.Length)
			return false;
		for(int i = 0; i < a.Length; i++)
		{
			if(!Equals(a[i], b[i]))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Removes the widgets not declared this frame, and forgets the parents not reached.
	/// </summary>
	private void RemoveUndeclaredWidgets()
	{
		List<WidgetLayoutChildren<Widget>>? unvisited = null;
		foreach(var (children, region) in _regions)
		{
			// A parent not reached has its cursor at 0, so all its widgets go.
			if(!region.Visited)
				(unvisited ??= new()).Add(children);
			region.RemoveFromCursor();
			region.Cursor = 0;
			region.Visited = false;
		}
		if(unvisited != null)
		{
			foreach(var children in unvisited)
				_regions.Remove(children);
		}
		_floating.RemoveFromCursor();
		_floating.Cursor = 0;
	}

	private QuickVar<T> GetVariable<T>(string variableName, Func<T>? initializer, T defaultValue)
	{
		if(variableName == null)
			throw new ArgumentNullException(nameof(variableName));
		if(_variables.TryGetValue(variableName, out var stored) && stored is QuickVar<T> variable)
			return variable;
		// A name first used with another type starts over with the new one.
		variable = new QuickVar<T>(initializer != null ? initializer() : defaultValue);
		_variables[variableName] = variable;
		return variable;
	}

	private void SetVariable<T>(string variableName, T value)
	{
		if(variableName == null)
			throw new ArgumentNullException(nameof(variableName));
		if(_variables.TryGetValue(variableName, out var stored) && stored is QuickVar<T> variable)
			variable.Value = value;
		else
			_variables[variableName] = new QuickVar<T>(value);
	}

	/// <summary>
	/// A declared widget with what it was made for.
	/// </summary>
	private sealed class Entry
	{
		public Entry(object widgetType, Widget widget, IQuickWidgetModifier[] modifiers, bool docked)
		{
			WidgetType = widgetType;
			Widget = widget;
			Modifiers = modifiers;
			Docked = docked;
		}

		public object WidgetType { get; }
		public Widget Widget { get; }
		public IQuickWidgetModifier[] Modifiers { get; }
		public bool Docked { get; }
	}

	/// <summary>
	/// The widgets made for one parent, in declaration order, and how many were declared so far
	/// this frame.
	/// </summary>
	private sealed class Region
	{
		private readonly WidgetLayoutChildren<Widget>? _children;
		private readonly WidgetDockedChildren<Widget>? _dockedChildren;

		public Region(WidgetLayoutChildren<Widget>? children, WidgetDockedChildren<Widget>? dockedChildren)
		{
			_children = children;
			_dockedChildren = dockedChildren;
		}

		public List<Entry> Entries { get; } = new();
		public int Cursor { get; set; }
		public bool Visited { get; set; }

		/// <summary>
		/// Adds the widget of the entry at the cursor to the parent, after the widgets of the
		/// entries before it (or before those after it), so the parent keeps declaration order.
		/// Other children of the parent stay where they are.
		/// </summary>
		public void Place(Entry entry)
		{
			WidgetChildren<Widget> target = entry.Docked ? _dockedChildren! : _children!;
			int index = -1;
			for(int i = Cursor - 1; i >= 0 && index < 0; i--)
			{
				if(Entries[i].Docked == entry.Docked)
				{
					int previous = target.IndexOf(Entries[i].Widget);
					if(previous >= 0)
						index = previous + 1;
				}
			}
			for(int i = Cursor + 1; i < Entries.Count && index < 0; i++)
			{
				if(Entries[i].Docked == entry.Docked)
					index = target.IndexOf(Entries[i].Widget);
			}
			target.Insert(index >= 0 ? index : target.Count, entry.Widget);
		}

		/// <summary>
		/// Removes the widgets of the entries from the cursor on.
		/// </summary>
		public void RemoveFromCursor()
			=> RemoveRange(Cursor, Entries.Count - Cursor);

		/// <summary>
		/// Removes count entries from index on, with their widgets.
		/// </summary>
		public void RemoveRange(int index, int count)
		{
			for(int i = index + count - 1; i >= index; i--)
			{
				Widget widget = Entries[i].Widget;
				if(_children == null)
					widget.Root?.RemoveDropTarget(widget);
				else if(Entries[i].Docked)
					_dockedChildren!.Remove(widget);
				else
					_children.Remove(widget);
				Entries.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// The gui handed to the callback.
	/// </summary>
	private sealed class ManagerGui : QuickGui
	{
		private readonly QuickWidgetManager _manager;

		public ManagerGui(QuickWidgetManager manager)
		{
			_manager = manager;
		}

		public override IGuiRoot Root => _manager._host.Root!;

		/// <summary>
		/// The layout algorithm of the current layout.
		/// </summary>
		public override ILayoutAlgorithm LayoutAlgorithm
		{
			get => _manager._layoutStack[^1].children?.LayoutAlgorithm!;
			set
			{
				var children = _manager._layoutStack[^1].children;
				if(children != null)
					children.LayoutAlgorithm = value;
			}
		}

		public override void SetVariable<T>(string variableName, T value)
			=> _manager.SetVariable(variableName, value);

		/// <summary>
		/// The pushed modifiers, then the call's own, so the call's own are applied last.
		/// </summary>
		public IQuickWidgetModifier[] GetAllModifiers<TWidget>(IQuickWidgetModifier<TWidget>[]? modifiers) where TWidget : Widget
		{
			var all = new List<IQuickWidgetModifier>();
			AddModifierStackToList(all);
			if(modifiers != null)
				all.AddRange(modifiers);
			return all.ToArray();
		}

		public void PopAllModifiers()
			=> ((IQuickGui)this).PopModifiers(GetModifierStackCount());

		protected override QuickGuiPhase GetPhase()
			=> _manager._phase;

		protected override TWidget DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, params IQuickWidgetModifier<TWidget>[] modifiers)
			=> _manager.DeclareWidget(widgetType, modifiers);

		protected override bool TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, [MaybeNullWhen(false)] out TWidget widget, params IQuickWidgetModifier<TWidget>[] modifiers)
			=> _manager.TryRetrieveWidget(widgetType, out widget, modifiers);

		protected override void InvalidateFutureRetrievals()
			=> _manager._retrievalsInvalid = true;

		protected override void PushLayout(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
			=> _manager.PushLayout(children, dockedChildren);

		protected override void PopLayout()
			=> _manager.PopLayout();

		protected override QuickVar<T> GetVariable<T>(string variableName, Func<T>? initializer, T defaultValue)
			=> _manager.GetVariable(variableName, initializer, defaultValue);
	}
}
