namespace Ixmeno.Serialization;

/// <summary>
/// Values of the marked type are written and read as the given type.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false)]
public class DeserializeAsAttribute : Attribute
{
    public Type Type { get; }

    public DeserializeAsAttribute(Type type)
    {
        Type = type;
    }
}
