namespace Ixmeno.Serialization;

/// <summary>
/// Gives a subtype of a <see cref="SerialBaseTypeAttribute"/> type its serial name. The first one is written;
/// all of them are read.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
public class SerialDerivedTypeAttribute : Attribute
{
    /// <summary>
    /// Serial name of the type, or null for the type's own name.
    /// </summary>
    public string? TypeName { get; set; }
}
