/*
 * Hashes a short as its own value widened to int with the sign kept, so -1 hashes to -1 and two
 * distinct shorts never share a hash.
 */
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class Int16Hasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type == typeof(short);
    }

    public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        var val = (short)obj;
        unchecked
        {
            return val; // This is a reversible hash function
        }
    }
}
