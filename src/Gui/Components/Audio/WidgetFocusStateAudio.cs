using Ixmeno.Audio;
using Ixmeno.Gui.Components.Focus;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Audio;

/// <summary>
/// Plays a sound when the widget gains the focus and another when it loses it, while the component
/// is active.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetFocusStateAudio : WidgetComponent
{
    [Serialize(Optional = true)]
    public ISoundEffect? FocusedSound { get; set; }

    [Serialize(Optional = true)]
    public ISoundEffect? DefocusedSound { get; set; }

    public WidgetFocusStateAudio(WidgetFocusController focusController)
    {
        if(focusController == null)
            throw new ArgumentNullException(nameof(focusController));
        // The handlers are attached for the life of the controller; nothing in this class detaches
        // them.
        focusController.Focused += OnFocused;
        focusController.Defocused += OnDefocused;
    }

    public void CopySettingsFrom(WidgetFocusStateAudio other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        // The sound objects are shared with the other component, not duplicated.
        FocusedSound = other.FocusedSound;
        DefocusedSound = other.DefocusedSound;
    }

    void OnFocused(object? sender, EventArgs e)
    {
        // While the component is inactive, focus changes make no sound.
        if(IsActive)
            WidgetAudio.Play(this, FocusedSound);
    }

    void OnDefocused(object? sender, EventArgs e)
    {
        // Same rule as focusing: silent while inactive.
        if(IsActive)
            WidgetAudio.Play(this, DefocusedSound);
    }
}
