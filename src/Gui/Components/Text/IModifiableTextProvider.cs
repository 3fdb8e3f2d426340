namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// A text that can also be set.
/// </summary>
public interface IModifiableTextProvider : ITextProvider
{
    new string Text { get; set; }
}
