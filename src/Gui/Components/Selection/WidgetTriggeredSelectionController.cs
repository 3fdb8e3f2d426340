using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Selection;

/// <summary>
/// A selection controller switched by a trigger, such as a button's clicks: a trigger selects an
/// unselected widget, and deselects a selected one if EnableDeselect is set.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTriggeredSelectionController : WidgetSelectionController
{
    public WidgetTriggeredSelectionController(ITrigger trigger)
    {
        if(trigger == null)
            throw new ArgumentNullException(nameof(trigger));
        trigger.Triggered += OnTriggered;
    }

    void OnTriggered(object? sender, EventArgs e)
    {
        if(!IsActive)
            return;
        if(!IsSelected)
            AttemptToSelect();
        else if(EnableDeselect)
            AttemptToDeselect();
    }
}
