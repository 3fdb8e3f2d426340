/*
 * Combines two float providers into one vector provider. Value reads both axes fresh, and a change
 * on either axis is forwarded as a vector change whose other component is that axis's current
 * value.
 */
using Ixmeno.Events;
using Ixmeno.Geometry;

namespace Ixmeno.Gui.Components.Values;

/// <summary>
/// A vector made of two float providers, one per axis.
/// </summary>
public class TwoFloatProvider : IValueProvider<Vector2>
{
    readonly IValueProvider<float> _x;
    readonly IValueProvider<float> _y;

    public event EventHandler<ValueChangedEventArgs<Vector2>>? ValueChanged;

    public TwoFloatProvider(IValueProvider<float> x, IValueProvider<float> y)
    {
        if(x == null)
            throw new ArgumentNullException(nameof(x));
        if(y == null)
            throw new ArgumentNullException(nameof(y));
        _x = x;
        _y = y;
        _x.ValueChanged += OnXChanged;
        _y.ValueChanged += OnYChanged;
    }

    public Vector2 Value => new Vector2(_x.Value, _y.Value);

    /// <summary>
    /// The unchanged Y is read at event time, so both old and new vectors share it. For example, X
    /// going from 1 to 3 with Y at 5 reports (1,5) to (3,5).
    /// </summary>
    void OnXChanged(object? sender, ValueChangedEventArgs<float> e) =>
        ValueChanged?.Invoke(this, new ValueChangedEventArgs<Vector2>(new Vector2(e.OldValue, _y.Value), new Vector2(e.NewValue, _y.Value)));

    void OnYChanged(object? sender, ValueChangedEventArgs<float> e) =>
        ValueChanged?.Invoke(this, new ValueChangedEventArgs<Vector2>(new Vector2(_x.Value, e.OldValue), new Vector2(_x.Value, e.NewValue)));
}
