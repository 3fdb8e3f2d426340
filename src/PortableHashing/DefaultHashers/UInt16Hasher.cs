/*
 * Hashes a ushort as its value widened to int, which is always between 0 and 65535, so distinct
 * values never collide.
 */
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class UInt16Hasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type == typeof(ushort);
    }

    public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        var val = (ushort)obj;
        unchecked
        {
            return val;
        }
    }
}
