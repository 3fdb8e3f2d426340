using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class SingleHasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type == typeof(float); // @NOTE: float is System.Single
    }

    public unsafe int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        var val = (float)obj;

        // Only zero is special-cased. Other values, NaN patterns included, hash to their raw IEEE
        // 754 bits.
        if (val.Equals(0f)) // Since this covers -0f and +0f, no need to explicitly check for that
        {
            return 0;
        }

        unchecked
        {
            // The float's bit pattern is reinterpreted as an int rather than converted, so 1f
            // hashes to 0x3F800000.
            return *(int*)&val;
        }
    }
}
