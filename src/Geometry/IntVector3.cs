using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using System;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;

/// <summary>
/// A structure that stores an integer with three components X, Y and Z.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public struct IntVector3 : IEquatable<IntVector3>, IComparable, IComparable<IntVector3>
{
    [PortableHash,
    Serialize(InheritMember = true)]
    public int X;

    [PortableHash,
    Serialize(InheritMember = true)]
    public int Y;

    [PortableHash,
    Serialize(InheritMember = true)]
    public int Z;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector3(int x, int y, int z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>
    /// Boxed values of any other type, and null, give false.
    /// </summary>
    public override readonly bool Equals(object? obj) =>
        obj is IntVector3 v && Equals(in v);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Equals(in IntVector3 v) =>
        X == v.X && Y == v.Y && Z == v.Z;

    bool IEquatable<IntVector3>.Equals(IntVector3 other) => Equals(in other);

    /// <summary>
    /// A null or non-IntVector3 argument throws on the unboxing cast.
    /// </summary>
    readonly int IComparable.CompareTo(object? obj) => CompareTo((IntVector3)obj!);

    // Lexicographic like IntVector2: X first, then Y, then Z.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int CompareTo(in IntVector3 v)
    {
        // X decides first, and Y and Z only break ties. Example: (1, 9, 9) sorts before (2, 0, 0).
        int c = X.CompareTo(v.X);
        if (c != 0)
            return c;
        c = Y.CompareTo(v.Y);
        if (c != 0)
            return c;
        return Z.CompareTo(v.Z);
    }

    int IComparable<IntVector3>.CompareTo(IntVector3 other) => CompareTo(in other);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override readonly int GetHashCode()
    {
        // unchecked lets the multiply-add wrap instead of throwing in a checked build. Example:
        // (0, 0, 0) hashes to 17·23³ = 206839.
        unchecked
        {
            int hashCode = 17;
            hashCode = hashCode * 23 + X;
            hashCode = hashCode * 23 + Y;
            hashCode = hashCode * 23 + Z;
            return hashCode;
        }
    }

    // The same form as IntVector2's text, space before each comma included.
    public override readonly string ToString() => $"{{X={X} ,Y={Y} ,Z={Z}}}";
}
