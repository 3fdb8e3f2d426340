namespace Ixmeno.Serialization.Generic;

/// <summary>
/// Marks a constructor of a class as being a constructor that the GenericSerializer can use to deserialize objects.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
public class GenericConstructorAttribute : Attribute
{
    /// <summary>
    /// Create a new GenericConstructorAttribute.
    /// </summary>
    public GenericConstructorAttribute()
    {
    }
}
