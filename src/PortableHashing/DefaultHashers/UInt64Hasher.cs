/*
 * Hashes a ulong by XOR-ing its low and high 32 bits, the same fold as for long, so equal bit
 * patterns hash alike in both types.
 */
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class UInt64Hasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type == typeof(ulong);
    }

    public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        var val = (ulong)obj;
        unchecked
        {
            return (int)val ^ (int)(val >> 32);
        }
    }
}
