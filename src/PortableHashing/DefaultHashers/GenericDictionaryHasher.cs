/*
 * Hashes closed generic dictionaries of the listed types. GetPortableHash uses reflection to close
 * the private generic method over the dictionary's key and value types. That method hashes each
 * pair and XORs the pair hashes together, so the result does not depend on enumeration order, and
 * an empty dictionary hashes to 0.
 */
using System.Collections.Generic;
using System.Reflection;
using Ixmeno.Collections;
using Ixmeno.Pooling;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class GenericDictionaryHasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher hasher, Type type)
    {
        // Open or partly open types are rejected because GetGenericArguments must supply concrete
        // types to close the generic method.
        if (!type.IsGenericType || type.ContainsGenericParameters || type.IsGenericTypeDefinition)
        {
            return false;
        }

        Type genericType = type.GetGenericTypeDefinition();
        // Only these exact generic definitions match; any other IDictionary implementation is not
        // handled here.
        return genericType == typeof(Dictionary<,>)
               || genericType == typeof(SortedDictionary<,>)
               || genericType == typeof(TempDictionary<,>)
               || genericType == typeof(ReversibleDictionary<,>)
               || genericType == typeof(System.Collections.Generic.IDictionary<,>);
    }

    public int GetPortableHash(PortableHasher hasher, object obj, Type type, MemberInfo? member = null)
    {
        MethodInfo method = typeof(GenericDictionaryHasher).GetMethod(
            nameof(GetPortableHashGeneric),
            BindingFlags.Static | BindingFlags.NonPublic)!;
        // For example, Dictionary<string, int> yields GetPortableHashGeneric<string, int>.
        method = method.MakeGenericMethod(type.GetGenericArguments());

        return (int)method.Invoke(null, new object?[] { hasher, obj, member })!;
    }

    private static int GetPortableHashGeneric<TKey, TValue>(
        PortableHasher hasher,
        IDictionary<TKey, TValue> dict,
        MemberInfo? member)
    {
        int hash = 0;

        foreach (KeyValuePair<TKey, TValue> kvp in dict)
        {
            // For a key hashing to 1 and a value hashing to 2, the pair hash is (17 * 23 + 1) * 23
            // + 2 = 9018.
            int pairHash = 17;
            pairHash = (pairHash * 23) + hasher.GetPortableHash(kvp.Key, member);
            pairHash = (pairHash * 23) + hasher.GetPortableHash(kvp.Value!, member);
            hash ^= pairHash;
        }

        return hash;
    }
}
