using System.Collections;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Selection;

/// <summary>
/// Keeps the selected widgets of a list or tree, in the order they were selected, and enforces its
/// MaxSelectedMode. Enumerating it gives the selected widgets.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class SelectionManager : ISelectionManager, IEnumerable<Widget>
{
    readonly List<WidgetSelectionController> _selected = new();

    [Serialize(Optional = true)]
    public MaxSelectedMode MaxSelectedMode { get; set; }

    public int SelectedCount => _selected.Count;

    public void CopySettingsFrom(SelectionManager other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        MaxSelectedMode = other.MaxSelectedMode;
    }

    /// <summary>
    /// Makes the widget the only selected one. The widget needs a selection controller among its
    /// components.
    /// </summary>
    public void SetSelectedWidget(Widget widget)
    {
        if(widget == null)
            throw new ArgumentNullException(nameof(widget));
        WidgetSelectionController controller = widget.Components.OfType<WidgetSelectionController>().FirstOrDefault()
            ?? throw new ArgumentException("The widget has no selection controller.", nameof(widget));
        foreach(WidgetSelectionController other in _selected.ToArray())
        {
            if(other != controller)
                other.SetSelected(false);
        }
        controller.SetSelected(true);
    }

    /// <summary>
    /// Deselects every selected widget, whether or not its controller lets the user deselect it.
    /// </summary>
    public void ClearSelected()
    {
        foreach(WidgetSelectionController controller in _selected.ToArray())
            controller.SetSelected(false);
    }

    public void DeselectWidget(Widget widget)
    {
        foreach(WidgetSelectionController controller in _selected.ToArray())
        {
            if(controller.Widget == widget)
                controller.SetSelected(false);
        }
    }

    void ISelectionManager.OnSelected(WidgetSelectionController controller)
    {
        if(_selected.Contains(controller))
            return;
        if(MaxSelectedMode == MaxSelectedMode.DeselectPrevious)
        {
            foreach(WidgetSelectionController previous in _selected.ToArray())
                previous.SetSelected(false);
        }
        _selected.Add(controller);
    }

    void ISelectionManager.OnDeselected(WidgetSelectionController controller) => _selected.Remove(controller);

    public IEnumerator<Widget> GetEnumerator()
    {
        foreach(WidgetSelectionController controller in _selected)
        {
            if(controller.Widget != null)
                yield return controller.Widget;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
