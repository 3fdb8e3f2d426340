/*
 * Event data holding the IWidgetParent that an event reports.
 */
namespace Ixmeno.Gui.Components.Hierarchy;

public class ParentEventArgs : EventArgs
{
    public IWidgetParent Parent { get; }

    public ParentEventArgs(IWidgetParent parent) => Parent = parent;
}
