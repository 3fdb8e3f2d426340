using Ixmeno.Audio;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Audio;

/// <summary>
/// Plays a sound when the component becomes active with its widget and another when it becomes
/// inactive, e.g. when a menu opens and closes.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetActiveStateAudio : WidgetComponent
{
    [Serialize(Optional = true)]
    public ISoundEffect? ActivatedSound { get; set; }

    [Serialize(Optional = true)]
    public ISoundEffect? DeactivatedSound { get; set; }

    public void CopySettingsFrom(WidgetActiveStateAudio other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        ActivatedSound = other.ActivatedSound;
        DeactivatedSound = other.DeactivatedSound;
    }

    protected override void OnComponentActivated() => WidgetAudio.Play(this, ActivatedSound);

    protected override void OnComponentDeactivated() => WidgetAudio.Play(this, DeactivatedSound);
}
