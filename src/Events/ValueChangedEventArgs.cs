namespace Ixmeno.Events;

/// <summary>
/// Carries the value before and after a change.
/// </summary>
public class ValueChangedEventArgs<T> : EventArgs
{
    public T OldValue { get; }

    public T NewValue { get; }

    public ValueChangedEventArgs(T oldValue, T newValue)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }
}
