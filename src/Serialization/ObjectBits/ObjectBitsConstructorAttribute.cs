using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectBits;

/// <summary>
/// Marks a constructor of a class as being a constructor that the ObjectBitsSerializer can use to serialize and/or deserialize objects.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
public class ObjectBitsConstructorAttribute : BaseConstructorAttribute
{
    /// <summary>
    /// Create a new ObjectBitsConstructorAttribute.
    /// </summary>
    public ObjectBitsConstructorAttribute()
    {
    }
}
