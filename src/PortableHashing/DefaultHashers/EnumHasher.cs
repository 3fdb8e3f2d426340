/*
 * Hashes an enum by converting it to its underlying integral value and hashing that through the
 * hasher, so it matches hashing the plain number.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;

namespace Ixmeno.PortableHashing.DefaultHashers
{
    [DefaultPortableHasher]
    public class EnumHasher : IPortableHasher
    {
        public bool CanPortableHash(PortableHasher h, Type type) => type.IsSubclassOf(typeof(Enum));

        public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo member = null)
        {
            // The type argument must be the enum type itself, since its underlying type picks the
            // conversion target.
            var val = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            return h.GetPortableHash(val, member);
        }
    }
}
