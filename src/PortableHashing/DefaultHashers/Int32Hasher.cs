/*
 * Hashes an int as the value itself, so two distinct ints never share a hash, and 0 hashes to 0.
 */
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class Int32Hasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type == typeof(int);
    }

    public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        var val = (int)obj;
        unchecked
        {
            return val;
        }
    }
}
