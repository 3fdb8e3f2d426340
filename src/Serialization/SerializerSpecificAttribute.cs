namespace Ixmeno.Serialization;

/// <summary>
/// Base of the attributes that can be limited to one kind of serializer.
/// </summary>
public abstract class SerializerSpecificAttribute : Attribute
{
    /// <summary>
    /// The serializer type (or a base of it) the attribute applies to, or null for every serializer.
    /// </summary>
    public Type? Serializer { get; set; }

    /// <summary>
    /// Whether the attribute applies to a serializer of the given type.
    /// </summary>
    public bool AppliesToSerializer(Type serializerType)
    {
        return Serializer is null || Serializer.IsAssignableFrom(serializerType);
    }
}
