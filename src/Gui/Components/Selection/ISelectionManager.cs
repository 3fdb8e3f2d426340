namespace Ixmeno.Gui.Components.Selection;

/// <summary>
/// Keeps the selection of a group of widgets: selection controllers report to it, and it may
/// deselect them.
/// </summary>
public interface ISelectionManager
{
    /// <summary>
    /// Deselects the widget if it is selected in this manager.
    /// </summary>
    void DeselectWidget(Widget widget);

    /// <summary>
    /// Called by a controller of this manager after it became selected.
    /// </summary>
    void OnSelected(WidgetSelectionController controller);

    /// <summary>
    /// Called by a controller of this manager after it became deselected or left the manager.
    /// </summary>
    void OnDeselected(WidgetSelectionController controller);
}
