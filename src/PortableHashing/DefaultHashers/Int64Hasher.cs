/*
 * Hashes a long by XOR-ing its low 32 bits with its high 32 bits.
 */
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class Int64Hasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type == typeof(long);
    }

    public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        var val = (long)obj;
        unchecked
        {
            // For example, 1L << 32 gives 0 ^ 1 = 1, the same hash as 1L.
            return (int)val ^ (int)(val >> 32);
        }
    }
}
