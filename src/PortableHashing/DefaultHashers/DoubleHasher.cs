/*
 * Hashes a double from its IEEE 754 bit pattern.
 */
using System;
using System.Reflection;

namespace Ixmeno.PortableHashing.DefaultHashers
{
    [DefaultPortableHasher]
    public class DoubleHasher : IPortableHasher
    {
        public bool CanPortableHash(PortableHasher h, Type type) => type == typeof(double);

        public unsafe int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo member = null)
        {
            var v = (double)obj;
            // Equals(0) holds for both 0.0 and -0.0, whose bits differ, so both give 0.
            if (v.Equals(0))
                return 0;
            var l = *(long*)&v;
            // XORs the two 32-bit halves, so 1.0 (0x3FF0000000000000) gives 0x3FF00000.
            return (int)l ^ (int)(l >> 32);
        }
    }
}
