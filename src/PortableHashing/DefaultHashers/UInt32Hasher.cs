/*
 * Hashes a uint by reinterpreting its bits as an int, so values above int.MaxValue turn negative;
 * for example, 4294967295 hashes to -1.
 */
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class UInt32Hasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type == typeof(uint);
    }

    public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        var val = (uint)obj;
        unchecked
        {
            return (int)val;
        }
    }
}
