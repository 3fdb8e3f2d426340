namespace Ixmeno.Serialization;

/// <summary>
/// Marks a type as serializable through reflection over its members.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
public class ReflectiveSerializationAttribute : Attribute
{
    /// <summary>
    /// If true, only members marked with <see cref="SerializeAttribute"/> are serialized; otherwise all public
    /// fields and read-write properties are too.
    /// </summary>
    public bool Explicit { get; set; }
    /// <summary>
    /// If false, a new instance is created without running its parameterless constructor.
    /// </summary>
    public bool InvokeDefaultConstructor { get; set; } = true;
}
