namespace Ixmeno.Gui.Components;

/// <summary>
/// A value provider whose value can also be set.
/// </summary>
public interface IModifiableValueProvider<T> : IValueProvider<T>
{
    new T Value { get; set; }
}
