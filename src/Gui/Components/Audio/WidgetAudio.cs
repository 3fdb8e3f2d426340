using Ixmeno.Audio;

namespace Ixmeno.Gui.Components.Audio;

/// <summary>
/// Plays the sounds of the GUI audio components.
/// </summary>
internal static class WidgetAudio
{
    /// <summary>
    /// Plays the sound through the audio group of the component's root, else through the global
    /// GUI group, else through the audio manager's default group. Nothing is played without a
    /// sound or an audio manager.
    /// </summary>
    public static void Play(WidgetComponent component, ISoundEffect? sound)
    {
        AudioManager? audio = App.Audio;
        if(sound == null || audio == null)
            return;
        AudioGroup group = (component.Root as GuiRoot)?.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup ?? audio.DefaultAudioGroup;
        audio.Play(sound, group);
    }
}
