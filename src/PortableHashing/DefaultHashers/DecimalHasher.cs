/*
 * Hashes a decimal by converting it to double and hashing that again, so decimals that round to
 * the same double hash alike.
 */
using System;
using System.Reflection;

namespace Ixmeno.PortableHashing.DefaultHashers
{
    [DefaultPortableHasher]
    public class DecimalHasher : IPortableHasher
    {
        public bool CanPortableHash(PortableHasher h, Type type) => type == typeof(decimal);

        public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo member = null)
            => h.GetPortableHash((double)(decimal)obj, member);
    }
}
