namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// The settings of something the user types text into.
/// </summary>
public interface ITextEditProperties
{
    /// <summary>
    /// Replaces or drops each typed character; null lets every character through.
    /// </summary>
    CharFilter CharFilter { get; set; }
}
