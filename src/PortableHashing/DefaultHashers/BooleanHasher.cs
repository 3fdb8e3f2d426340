/*
 * Hashes a bool as 1 for true and 0 for false; false thus matches the 0 that PortableHasher
 * returns for null.
 */
using System;
using System.Reflection;

namespace Ixmeno.PortableHashing.DefaultHashers
{
    [DefaultPortableHasher]
    public class BooleanHasher : IPortableHasher
    {
        public bool CanPortableHash(PortableHasher h, Type type) => type == typeof(bool);

        public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo member = null)
        {
            var b = (bool)obj;
            return b ? 1 : 0;
        }
    }
}
