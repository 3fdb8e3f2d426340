using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Selection;

/// <summary>
/// Holds whether the widget is selected, and reports each change to its selection manager, which
/// may deselect other widgets in turn.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetSelectionController : WidgetComponent
{
    bool p_isSelected;
    ISelectionManager? p_selectionManager;

    public event EventHandler<EventArgs>? Selected;
    public event EventHandler<EventArgs>? Deselected;

    /// <summary>
    /// Raised after either Selected or Deselected.
    /// </summary>
    public event EventHandler<EventArgs>? SelectionChanged;

    public bool IsSelected => p_isSelected;

    /// <summary>
    /// True to let the user deselect a selected widget again (a check box); false keeps it selected
    /// until something else deselects it (a radio button or a list item).
    /// </summary>
    [Serialize(Optional = true)]
    public bool EnableDeselect { get; set; }

    /// <summary>
    /// The manager the selection is kept with. A selected widget moving to another manager is
    /// taken out of the old one and reported to the new one.
    /// </summary>
    public ISelectionManager? SelectionManager
    {
        get => p_selectionManager;
        set
        {
            if(value != p_selectionManager)
            {
                ISelectionManager? oldManager = p_selectionManager;
                p_selectionManager = value;
                if(p_isSelected)
                {
                    oldManager?.OnDeselected(this);
                    p_selectionManager?.OnSelected(this);
                }
            }
        }
    }

    public void CopySettingsFrom(WidgetSelectionController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        EnableDeselect = other.EnableDeselect;
    }

    /// <summary>
    /// Selects the widget. Returns whether it is selected afterwards.
    /// </summary>
    public bool AttemptToSelect()
    {
        SetSelected(true);
        return p_isSelected;
    }

    /// <summary>
    /// Deselects the widget. Returns whether it is deselected afterwards.
    /// </summary>
    public bool AttemptToDeselect()
    {
        SetSelected(false);
        return !p_isSelected;
    }

    /// <summary>
    /// Changes the selection and tells the manager, then raises the events.
    /// </summary>
    internal void SetSelected(bool selected)
    {
        if(selected == p_isSelected)
            return;
        p_isSelected = selected;
        if(selected)
        {
            p_selectionManager?.OnSelected(this);
            Selected?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            p_selectionManager?.OnDeselected(this);
            Deselected?.Invoke(this, EventArgs.Empty);
        }
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }
}
