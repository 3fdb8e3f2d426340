/*
 * Hashes closed Nullable types. A null value hashes to 0; any other value is hashed as its
 * underlying type.
 */
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class NullableHasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher hasher, Type type)
    {
        return type.IsGenericType
               && !type.ContainsGenericParameters
               && !type.IsGenericTypeDefinition
               && (type.GetGenericTypeDefinition() == typeof(Nullable<>));
    }

    public int GetPortableHash(PortableHasher hasher, object? obj, Type type, MemberInfo? member = null)
    {
        if (obj is null)
        {
            return 0;
        }

        // Boxing a Nullable that has a value yields the underlying value, so obj is passed along
        // with the unwrapped type.
        return hasher.GetPortableHash(obj, Nullable.GetUnderlyingType(type)!, member);
    }
}
