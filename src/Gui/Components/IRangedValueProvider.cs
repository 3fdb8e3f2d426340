using Ixmeno.Events;

namespace Ixmeno.Gui.Components;

/// <summary>
/// A settable value with the range it is meant to stay in.
/// </summary>
public interface IRangedValueProvider<T> : IModifiableValueProvider<T>
{
    T MinValue { get; }
    T MaxValue { get; }
    event EventHandler<ValueChangedEventArgs<T>> MinValueChanged;
    event EventHandler<ValueChangedEventArgs<T>> MaxValueChanged;
}
