using System;
using System.Reflection;

namespace Ixmeno.PortableHashing.DefaultHashers
{
    /// <summary>
    /// <para>Hashing serializer for arrays.</para>
    /// <para>Note that object instances are hashed polymorphically, using their runtime-type.</para>
    /// </summary>
    [DefaultPortableHasher]
    public class ArrayHasher : IPortableHasher
    {
        /// <summary>
        /// This accepts every array type, so arrays never fall through to reflection.
        /// </summary>
        public bool CanPortableHash(PortableHasher hasher, Type type) => type.IsArray;

        public int GetPortableHash(PortableHasher hasher, object obj, Type type, MemberInfo member = null)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var array = (Array)obj;
            var hc = 17;
            foreach (var o in array)
                hc = hc * 23 + hasher.GetPortableHash(o, member);
            return hc;
        }
    }
}
