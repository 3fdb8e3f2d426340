/*
 * Hashes a byte as its own value, 0 to 255, and is chosen only when the type is exactly byte.
 */
using System;
using System.Reflection;

namespace Ixmeno.PortableHashing.DefaultHashers
{
    [DefaultPortableHasher]
    public class ByteHasher : IPortableHasher
    {
        public bool CanPortableHash(PortableHasher h, Type type) => type == typeof(byte);

        public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo member = null)
        {
            var b = (byte)obj;
            return b;
        }
    }
}
