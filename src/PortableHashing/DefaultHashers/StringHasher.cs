/*
 * Hashes strings on their UTF-16 chars. Two running hashes each take alternating pairs of chars
 * packed into one int, and they are combined at the end. A null string hashes to 0.
 */
using System.Reflection;
namespace Ixmeno.PortableHashing.DefaultHashers;

[DefaultPortableHasher]
public class StringHasher : IPortableHasher
{
    public bool CanPortableHash(PortableHasher h, Type type)
    {
        return type == typeof(string);
    }

    public int GetPortableHash(PortableHasher h, object obj, Type type, MemberInfo? member = null)
    {
        var val = (string)obj;

        if (val is null)
        {
            return 0;
        }

        unchecked
        {
            int hash1 = (5381 << 16) + 5381; // 352654597
            int hash2 = hash1;

            int index = 0;
            int length;
            // Each pass consumes up to four chars: two into hash1 and, if any remain, two into
            // hash2.
            for (length = val.Length; length > 0; length -= 4)
            {
                // The char at index fills the low 16 bits and the following char, if there is one,
                // fills the high 16 bits.
                hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ (val[index] | (index < val.Length - 1 ? val[index + 1] << 16 : 0));
                // When two or fewer chars remain, only hash1 takes them; for "ab", hash2 keeps its
                // starting value.
                if (length <= 2)
                {
                    break;
                }

                index += 2;
                hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ (val[index] | (index < val.Length - 1 ? val[index + 1] << 16 : 0));
                index += 2;
            }

            return hash1 + (hash2 * 1_566_083_941);
        }
    }
}
