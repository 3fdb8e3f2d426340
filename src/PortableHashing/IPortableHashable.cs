using System.Reflection;

namespace Ixmeno.PortableHashing;

/// <summary>
/// An object that computes its own portable hash.
/// </summary>
public interface IPortableHashable
{
    int GetPortableHash(PortableHasher hasher, MemberInfo? member);
}
