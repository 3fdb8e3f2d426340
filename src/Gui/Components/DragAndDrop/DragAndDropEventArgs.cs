namespace Ixmeno.Gui.Components.DragAndDrop;

/// <summary>
/// A drag and drop step: the widget dragged from, the widget it is over or was dropped on (null
/// when canceled) and the dragged data.
/// </summary>
public class DragAndDropEventArgs : EventArgs
{
    public Widget Source { get; }
    public Widget? Target { get; }
    public object Data { get; }

    public DragAndDropEventArgs(Widget source, Widget? target, object data)
    {
        Source = source;
        Target = target;
        Data = data;
    }
}
