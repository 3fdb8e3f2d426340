using Ixmeno.Events;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// A text that reports its changes.
/// </summary>
public interface ITextProvider
{
    string Text { get; }
    event EventHandler<ValueChangedEventArgs<string>> TextChanged;
}
