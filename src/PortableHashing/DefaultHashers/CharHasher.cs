/*
 * Hashes a char from its UTF-16 code unit.
 */
using System;
using System.Reflection;

namespace Ixmeno.PortableHashing.DefaultHashers
{
    [DefaultPortableHasher]
    public class CharHasher : IPortableHasher
    {
        public bool CanPortableHash(PortableHasher h, Type type) => type == typeof(char);

        public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo member = null)
        {
            var c = (char)obj;
            // Copies the 16-bit code into both halves, so 'A' (0x41) gives 0x00410041.
            return c | (c << 16);
        }
    }
}
