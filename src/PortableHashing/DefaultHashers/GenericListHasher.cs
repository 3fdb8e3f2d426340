/*
 * Hashes closed List, TempList, ListDataSource, IList and ICollection types. GetPortableHash uses
 * reflection to close a private generic method over the element type. That method folds the
 * element hashes in order, so the same elements in a different order usually hash differently.
 */
using System.Collections.Generic;
using System.Reflection;
using Ixmeno.Gui.Components.DataBinding;
using Ixmeno.Pooling;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class GenericListHasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher hasher, Type type)
    {
        // Matching uses the exact generic definition, so other list types fall through to other
        // hashers.
        return type.IsGenericType
               && !type.ContainsGenericParameters
               && !type.IsGenericTypeDefinition
               && (type.GetGenericTypeDefinition() == typeof(List<>)
                   || type.GetGenericTypeDefinition() == typeof(TempList<>)
                   || type.GetGenericTypeDefinition() == typeof(ListDataSource<>)
                   || type.GetGenericTypeDefinition() == typeof(IList<>)
                   || type.GetGenericTypeDefinition() == typeof(ICollection<>));
    }

    public int GetPortableHash(PortableHasher hasher, object obj, Type type, MemberInfo? member = null)
    {
        MethodInfo method = typeof(GenericListHasher).GetMethod(
            nameof(GetPortableHashCollection),
            BindingFlags.Static | BindingFlags.NonPublic)!;
        method = method.MakeGenericMethod(type.GetGenericArguments());

        // obj must implement ICollection<T> for the Invoke to bind. An IList<T> is hashed by index,
        // any other ICollection<T> in enumeration order.
        return (int)method.Invoke(null, new object?[] { hasher, obj, member })!;
    }

    private static int GetPortableHashCollection<T>(PortableHasher hasher, ICollection<T> collection, MemberInfo? member)
    {
        // Lists are walked by index; both paths use the same fold, so equal elements in equal
        // order hash alike either way.
        if (collection is IList<T> list)
        {
            return GetPortableHashGeneric(hasher, list, member);
        }

        int hash = 17;
        foreach (T item in collection)
        {
            // For items hashing to 1 and 2, the result is (17 * 17 + 1) * 17 + 2 = 4932; an empty
            // collection gives 17.
            hash = (hash * 17) + hasher.GetPortableHash(item, member);
        }

        return hash;
    }

    private static int GetPortableHashGeneric<T>(PortableHasher hasher, IList<T> list, MemberInfo? member)
    {
        int hash = 17;

        for (int i = 0; i < list.Count; ++i)
        {
            hash = (hash * 17) + hasher.GetPortableHash(list[i], member);
        }

        return hash;
    }
}
