using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectText;

/// <summary>
/// Marks a constructor of a class as being a constructor that the ObjectTextSerializer can use to serialize and/or deserialize objects.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
public class ObjectTextConstructorAttribute : BaseConstructorAttribute
{
    /// <summary>
    /// Create a new ObjectTextConstructorAttribute.
    /// </summary>
    public ObjectTextConstructorAttribute()
    {
    }
}
