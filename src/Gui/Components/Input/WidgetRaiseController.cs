using System.Collections;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Input;

/// <summary>
/// Brings the widget in front of its siblings when it is clicked anywhere, also on a child.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetRaiseController : WidgetComponent
{
    public void CopySettingsFrom(WidgetRaiseController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
    }

    protected internal override bool OnMouseEntered(ref bool childReacted) => OnMouseStayed(ref childReacted);

    protected internal override bool OnMouseStayed(ref bool childReacted)
    {
        if(App.Mouse.LeftButton.WasPressed)
            RaiseToFront(Widget!);
        return false;
    }

    /// <summary>
    /// Raises the widget within whatever holds it: the root when it is a drop target, otherwise the
    /// children component of the widget tree that contains it. A widget does not tell its parent,
    /// so the tree is searched from the root widget.
    /// </summary>
    internal static void RaiseToFront(Widget widget)
    {
        IGuiRoot? root = widget.Root;
        if(root == null)
            return;
        root.RaiseToFront(widget);
        if(root.RootWidget is Widget rootWidget)
            RaiseWithin(rootWidget, widget);
    }

    static bool RaiseWithin(Widget container, Widget widget)
    {
        foreach(WidgetComponent component in container.Components)
        {
            if(component is IChildRaiseable raiseable && component is IEnumerable children)
            {
                foreach(object child in children)
                {
                    if(ReferenceEquals(child, widget))
                    {
                        raiseable.RaiseToFront(widget);
                        return true;
                    }
                }
                foreach(object child in children)
                {
                    if(child is Widget childWidget && RaiseWithin(childWidget, widget))
                        return true;
                }
            }
        }
        return false;
    }
}
