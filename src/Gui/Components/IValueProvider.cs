using Ixmeno.Events;

namespace Ixmeno.Gui.Components;

/// <summary>
/// A value that reports its changes.
/// </summary>
public interface IValueProvider<T>
{
    T Value { get; }
    event EventHandler<ValueChangedEventArgs<T>> ValueChanged;
}
