/*
 * Hashes closed KeyValuePair types. Because the key and value types are known only at run time,
 * their properties are read by reflection. The two hashes are then combined with the same 17 and
 * 23 scheme that GenericDictionaryHasher uses for each pair.
 */
using System.Collections.Generic;
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class KeyValuePairHasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type.IsGenericType
               && !type.ContainsGenericParameters
               && !type.IsGenericTypeDefinition
               && (type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>));
    }

    public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        // The struct arrives boxed as object, so Key and Value are fetched through the closed
        // type's properties.
        object? key = type.GetProperty("Key")!.GetValue(obj, null);
        object? value = type.GetProperty("Value")!.GetValue(obj, null);

        int hash = 17;
        unchecked
        {
            // With the same inputs, the result matches the per-pair term in
            // GenericDictionaryHasher.
            hash = (hash * 23) + h.GetPortableHash(key!, member);
            hash = (hash * 23) + h.GetPortableHash(value!, member);
        }
        return hash;
    }
}
