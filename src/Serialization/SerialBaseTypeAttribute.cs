namespace Ixmeno.Serialization;

/// <summary>
/// Values of the marked type are written with the serial name of their runtime type, so subtypes read back.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
public class SerialBaseTypeAttribute : Attribute
{
    /// <summary>
    /// Name of the entry holding the type name.
    /// </summary>
    public string TypeFieldName { get; set; } = "Type";
    /// <summary>
    /// Name of the entry holding the value.
    /// </summary>
    public string ValueFieldName { get; set; } = "Value";
    /// <summary>
    /// If true, only subtypes marked with <see cref="SerialDerivedTypeAttribute"/> are allowed.
    /// </summary>
    public bool Explicit { get; set; }
}
