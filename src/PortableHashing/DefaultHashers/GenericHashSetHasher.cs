/*
 * Hashes closed HashSet and TempHashSet types. GetPortableHash uses reflection to close the
 * private generic method over the element type. That method XORs the element hashes together.
 */
using System.Reflection;
using Ixmeno.Pooling;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class GenericHashSetHasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher hasher, Type type)
    {
        // Only these two exact generic definitions match; other ISet implementations are not
        // handled here.
        return type.IsGenericType
               && !type.ContainsGenericParameters
               && !type.IsGenericTypeDefinition
               && (type.GetGenericTypeDefinition() == typeof(HashSet<>)
                   || type.GetGenericTypeDefinition() == typeof(TempHashSet<>));
    }

    public int GetPortableHash(PortableHasher hasher, object obj, Type type, MemberInfo? member = null)
    {
        MethodInfo method = typeof(GenericHashSetHasher).GetMethod(
            nameof(GetPortableHashGeneric),
            BindingFlags.Static | BindingFlags.NonPublic)!;
        method = method.MakeGenericMethod(type.GetGenericArguments());

        return (int)method.Invoke(null, new object?[] { hasher, obj, member })!;
    }

    private static int GetPortableHashGeneric<T>(PortableHasher hasher, HashSet<T> set, MemberInfo? member)
    {
        int hash = 0;

        foreach (var item in set)
        {
            // XOR makes the result independent of enumeration order. An empty set gives 0, and two
            // elements with equal hashes cancel each other out.
            hash ^= hasher.GetPortableHash(item, member);
        }

        return hash;
    }
}
