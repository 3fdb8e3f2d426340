using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Focus;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Menus;

/// <summary>
/// The focus controller of a menu. Clicking one of the menu's items gives the focus up, and with
/// EnableChainedWidgetChecking a press on a widget chained to the menu, such as an open submenu,
/// does not count as a press outside.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetMenuFocusController : WidgetMouseFocusController
{
    readonly WidgetChildren<Widget> _menuChildren;

    /// <summary>
    /// Raised after one of the menu's items was clicked and the focus given up.
    /// </summary>
    public event EventHandler<EventArgs>? MenuItemClicked;

    /// <summary>
    /// True to treat the widgets chained to the menu's items (submenus and their items) as inside
    /// the menu.
    /// </summary>
    [Serialize(Optional = true)]
    public bool EnableChainedWidgetChecking { get; set; }

    /// <param name="manager">The manager of the menu's focus.</param>
    /// <param name="menuChildren">The menu's items.</param>
    public WidgetMenuFocusController(FocusedWidgetManager manager, WidgetChildren<Widget> menuChildren) : base(manager)
    {
        if(menuChildren == null)
            throw new ArgumentNullException(nameof(menuChildren));
        _menuChildren = menuChildren;
        foreach(Widget child in _menuChildren)
            OnChildAdded(null, new ChildEventArgs<Widget>(child));
        _menuChildren.ChildAdded += OnChildAdded;
        _menuChildren.ChildRemoved += OnChildRemoved;
    }

    public void CopySettingsFrom(WidgetMenuFocusController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        EnableChainedWidgetChecking = other.EnableChainedWidgetChecking;
    }

    protected override bool IsMouseInside()
    {
        if(base.IsMouseInside())
            return true;
        if(!EnableChainedWidgetChecking)
            return false;
        Vector2 mouse = Root!.UIMouseLocation;
        var visited = new HashSet<Widget>();
        foreach(Widget chained in _menuChildren.GetChainedWidgets())
        {
            if(IsMouseOverChain(chained, mouse, visited))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Looks at the widget and, through its components, at every widget chained to it.
    /// </summary>
    static bool IsMouseOverChain(Widget widget, Vector2 mouse, HashSet<Widget> visited)
    {
        if(!visited.Add(widget))
            return false;
        if(widget.GetWidgetsUnderPoint(mouse).Any())
            return true;
        foreach(WidgetComponent component in widget.Components)
        {
            foreach(Widget chained in component.GetChainedWidgets())
            {
                if(IsMouseOverChain(chained, mouse, visited))
                    return true;
            }
        }
        return false;
    }

    void OnChildAdded(object? sender, ChildEventArgs<Widget> e)
    {
        if(e.Child is IClickableMenuItem item)
            item.MenuItemClicked += OnMenuItemClicked;
    }

    void OnChildRemoved(object? sender, ChildEventArgs<Widget> e)
    {
        if(e.Child is IClickableMenuItem item)
            item.MenuItemClicked -= OnMenuItemClicked;
    }

    void OnMenuItemClicked(object? sender, EventArgs e)
    {
        RelinquishFocus();
        MenuItemClicked?.Invoke(this, EventArgs.Empty);
    }
}
