using Ixmeno.Audio;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Audio;

/// <summary>
/// Plays a sound each time a trigger fires while the component is active, such as a button's
/// click.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTriggeredAudio : WidgetComponent
{
    [Serialize(Optional = true)]
    public ISoundEffect? TriggeredSound { get; set; }

    public WidgetTriggeredAudio(ITrigger trigger)
    {
        if(trigger == null)
            throw new ArgumentNullException(nameof(trigger));
        trigger.Triggered += OnTriggered;
    }

    public void CopySettingsFrom(WidgetTriggeredAudio other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        TriggeredSound = other.TriggeredSound;
    }

    void OnTriggered(object? sender, EventArgs e)
    {
        if(IsActive)
            WidgetAudio.Play(this, TriggeredSound);
    }
}
