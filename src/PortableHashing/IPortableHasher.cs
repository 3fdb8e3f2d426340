using System.Reflection;

namespace Ixmeno.PortableHashing;

/// <summary>
/// Computes portable hashes of objects of the types it accepts.
/// </summary>
public interface IPortableHasher
{
    bool CanPortableHash(PortableHasher hasher, Type type);
    int GetPortableHash(PortableHasher hasher, object obj, Type type, MemberInfo? member = null);
}
