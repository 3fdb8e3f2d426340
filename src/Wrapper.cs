using Ixmeno.Events;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;

namespace Ixmeno;

/// <summary>
/// The <c>Wrapper</c> class extends its generic parameter to be resolvable via reference and to generate events when its <see cref="Value"/> changes.
/// </summary>
/// <typeparam name="TValue">The type of the value that should be wrapped.</typeparam>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public class Wrapper<TValue>
{
    /// <summary>
    /// The internal value of the wrapper.
    /// </summary>
    private TValue p_value;

    /// <summary>
    /// An event that should be generated when the <see cref="Value"/> of the wrapper changes.
    /// </summary>
    public event EventHandler<ValueChangedEventArgs<TValue>>? ValueChanged;

    /// <summary>
    /// The value that is wrapped by this instance.
    /// </summary>
    [PortableHash]
    [Serialize(Alias = "", InheritMember = true)]
    public TValue Value
    {
        get
        {
            return p_value;
        }
        set
        {
            // Check if the value actually changed
            if (!EqualityComparer<TValue>.Default.Equals(p_value, value))
            {
                // Store the old value
                TValue oldValue = p_value;

                // Set the new value
                p_value = value;

                // Call the event
                ValueChanged?.Invoke(this, new ValueChangedEventArgs<TValue>(oldValue, Value));
            }
        }
    }

    /// <summary>
    /// Create a new wrapper instance.
    /// </summary>
    /// <param name="value">The initial value of the wrapper.</param>
    public Wrapper(TValue value)
    {
        // Assigning through the property raises no event here because no handler can be attached
        // yet. For a non-default value the setter still sees the default field value as the old
        // one.
        Value = value;
    }

    /// <summary>
    /// Implicit conversion operator to unwrap the value of a <c>Wrapper</c> in implicitly typed contexts.
    /// </summary>
    /// <param name="wrapper">The wrapper instance.</param>
    public static implicit operator TValue(Wrapper<TValue> wrapper)
    {
        // A null wrapper throws here rather than giving a default value.
        return wrapper.Value;
    }
}
