using Ixmeno.Audio;
using Ixmeno.Gui.Components.Selection;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Audio;

/// <summary>
/// Plays a sound when the widget is selected and another when it is deselected, while the
/// component is active.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetSelectionStateAudio : WidgetComponent
{
    [Serialize(Optional = true)]
    public ISoundEffect? SelectedSound { get; set; }

    [Serialize(Optional = true)]
    public ISoundEffect? DeselectedSound { get; set; }

    public WidgetSelectionStateAudio(WidgetSelectionController selectionController)
    {
        if(selectionController == null)
            throw new ArgumentNullException(nameof(selectionController));
        // The handlers stay attached for the controller's lifetime; nothing in this class removes
        // them.
        selectionController.Selected += OnSelected;
        selectionController.Deselected += OnDeselected;
    }

    public void CopySettingsFrom(WidgetSelectionStateAudio other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        // The sounds are shared references, so both components play the same instances.
        SelectedSound = other.SelectedSound;
        DeselectedSound = other.DeselectedSound;
    }

    void OnSelected(object? sender, EventArgs e)
    {
        // Selection changes are silent while the component is inactive.
        if(IsActive)
            WidgetAudio.Play(this, SelectedSound);
    }

    void OnDeselected(object? sender, EventArgs e)
    {
        // Deselection is silent too while the component is inactive.
        if(IsActive)
            WidgetAudio.Play(this, DeselectedSound);
    }
}
