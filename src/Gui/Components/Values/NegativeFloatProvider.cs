using Ixmeno.Events;

namespace Ixmeno.Gui.Components.Values;

/// <summary>
/// The negated value of another float provider, e.g. a scroll bar value turned into a content
/// offset.
/// </summary>
public class NegativeFloatProvider : IValueProvider<float>
{
    readonly IValueProvider<float> _source;

    public event EventHandler<ValueChangedEventArgs<float>>? ValueChanged;

    public NegativeFloatProvider(IValueProvider<float> source)
    {
        if(source == null)
            throw new ArgumentNullException(nameof(source));
        _source = source;
        _source.ValueChanged += OnSourceValueChanged;
    }

    public float Value => -_source.Value;

    void OnSourceValueChanged(object? sender, ValueChangedEventArgs<float> e) =>
        ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(-e.OldValue, -e.NewValue));
}
