namespace Ixmeno.Gui.Components.Selection;

/// <summary>
/// A widget whose selection a list or tree hands to a shared selection manager.
/// </summary>
public interface ISelectableWidget
{
    /// <summary>
    /// The manager the widget's selection is kept with, or null for none.
    /// </summary>
    ISelectionManager SelectionManager { set; }
}
