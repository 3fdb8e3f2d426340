using Ixmeno.Developer.Editing;
using Ixmeno.Gui;
using Ixmeno.Gui.Quick;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.SourceGenerators;
using System;
using System.IO;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;

/// <summary>
/// A structure that stores an integer with four components X Y Z and W.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[GenerateSwizzles(new[] { "X", "Y", "Z", "W" }, "IntVector2", new[] { "X", "Y" })]
[GenerateSwizzles(new[] { "X", "Y", "Z", "W" }, "IntVector3", new[] { "X", "Y", "Z" })]
[GenerateSwizzles(new[] { "X", "Y", "Z", "W" }, "IntVector4", new[] { "X", "Y", "Z", "W" })]
public partial struct IntVector4 :
    IEquatable<IntVector4>, IComparable, IComparable<IntVector4>, IEditable, IFormattable,
    IObjectTextSerializable, IBinarySerializable, IObjectBitsSerializable,
    IObjectTextContentDeserializable, IBinaryContentDeserializable, IObjectBitsContentDeserializable,
    IEqualityOperators<IntVector4, IntVector4, bool>,
    IAdditionOperators<IntVector4, IntVector4, IntVector4>,
    ISubtractionOperators<IntVector4, IntVector4, IntVector4>,
    IUnaryNegationOperators<IntVector4, IntVector4>,
    IMultiplyOperators<IntVector4, IntVector4, IntVector4>,
    IDivisionOperators<IntVector4, IntVector4, IntVector4>,
    IModulusOperators<IntVector4, IntVector4, IntVector4>,
    IMultiplyOperators<IntVector4, int, IntVector4>,
    IDivisionOperators<IntVector4, int, IntVector4>,
    IModulusOperators<IntVector4, int, IntVector4>,
    IAdditiveIdentity<IntVector4, IntVector4>,
    IMultiplicativeIdentity<IntVector4, IntVector4>
{
    /// <summary>
    /// A zero vector
    /// </summary>
    public static readonly IntVector4 Zero = new IntVector4(0, 0, 0, 0);

    /// <summary>
    /// A vector with each component set to 1.
    /// </summary>
    public static readonly IntVector4 One = new IntVector4(1, 1, 1, 1);

    /// <summary>
    /// The X component.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash]
    public int X;

    /// <summary>
    /// The Y component.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash]
    public int Y;

    /// <summary>
    /// The Z component.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash]
    public int Z;

    /// <summary>
    /// The W component.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash]
    public int W;

    // Zero serves as the additive identity for generic math code, so x + AdditiveIdentity == x for
    // every x.
    static IntVector4 IAdditiveIdentity<IntVector4, IntVector4>.AdditiveIdentity => Zero;

    // One serves as the multiplicative identity because * is component-wise: (3,4,5,6) * (1,1,1,1)
    // gives (3,4,5,6).
    static IntVector4 IMultiplicativeIdentity<IntVector4, IntVector4>.MultiplicativeIdentity => One;

    #region Constructors

    /// <summary>
    /// Constructs a vector that is (x, y, z, w)
    /// </summary>
    /// <param name="x">The x component.</param>
    /// <param name="y">The y component.</param>
    /// <param name="z">The z component.</param>
    /// <param name="w">The w component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector4(int x, int y, int z, int w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }

    /// <summary>
    /// Constructs a vector where all the components are (xyzw, xyzw, xyzw, xyzw)
    /// </summary>
    /// <param name="xyzw">The x y z and w component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector4(int xyzw)
    {
        X = xyzw;
        Y = xyzw;
        Z = xyzw;
        W = xyzw;
    }

    /// <summary>
    /// Constructs a vector that is (x, y, z, w)
    /// </summary>
    /// <param name="xy">The x and y component.</param>
    /// <param name="z">The z component.</param>
    /// <param name="w">The w component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector4(in IntVector2 xy, int z, int w)
    {
        X = xy.X;
        Y = xy.Y;
        Z = z;
        W = w;
    }

    /// <summary>
    /// Constructs a vector that is (x, y, z, w)
    /// </summary>
    /// <param name="x">The x component.</param>
    /// <param name="yz">The y and z component.</param>
    /// <param name="w">The w component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector4(int x, in IntVector2 yz, int w)
    {
        X = x;
        Y = yz.X;
        Z = yz.Y;
        W = w;
    }

    /// <summary>
    /// Constructs a vector that is (x, y, z, w)
    /// </summary>
    /// <param name="x">The x component.</param>
    /// <param name="y">The y component.</param>
    /// <param name="zw">The z and w component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector4(int x, int y, in IntVector2 zw)
    {
        X = x;
        Y = y;
        Z = zw.X;
        W = zw.Y;
    }

    /// <summary>
    /// Constructs a vector that is (x, y, z, w)
    /// </summary>
    /// <param name="xyz">The x y and z component.</param>
    /// <param name="w">The w component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector4(in IntVector3 xyz, int w)
    {
        X = xyz.X;
        Y = xyz.Y;
        Z = xyz.Z;
        W = w;
    }

    /// <summary>
    /// Constructs a vector that is (x, y, z, w)
    /// </summary>
    /// <param name="x">The x component.</param>
    /// <param name="yzw">The y z and w component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector4(int x, in IntVector3 yzw)
    {
        X = x;
        Y = yzw.X;
        Z = yzw.Y;
        W = yzw.Z;
    }

    /// <summary>
    /// Constructs a vector that is (x, y, z, w)
    /// </summary>
    /// <param name="xy">The x and y component.</param>
    /// <param name="zw">The z and w component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector4(in IntVector2 xy, in IntVector2 zw)
    {
        X = xy.X;
        Y = xy.Y;
        Z = zw.X;
        W = zw.Y;
    }

    /// <summary>
    /// Retrieve each component belonging to the vector.
    /// </summary>
    /// <param name="x">[Out] The X component.</param>
    /// <param name="y">[Out] The Y component.</param>
    /// <param name="z">[Out] The Z component.</param>
    /// <param name="w">[Out] The W component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly void Deconstruct(out int x, out int y, out int z, out int w)
    {
        x = X;
        y = Y;
        z = Z;
        w = W;
    }

    #endregion

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object is equal to the current object; otherwise, false.
    /// </returns>
    public readonly override bool Equals(object? obj) => obj is IntVector4 v && Equals(v);

    /// <summary>
    /// Check if two instances of this type are equal.
    /// </summary>
    /// <param name="v">The other vector.</param>
    /// <returns>Whether the two vectors are equal.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Equals(in IntVector4 v) => X.Equals(v.X) && Y.Equals(v.Y) && Z.Equals(v.Z) && W.Equals(v.W);

    bool IEquatable<IntVector4>.Equals(IntVector4 other) => Equals(in other);

    // This untyped comparison unboxes with a direct cast, so a null or non-IntVector4 argument
    // throws instead of returning a value.
    readonly int IComparable.CompareTo(object? obj)
    {
        return CompareTo((IntVector4)obj);
    }

    /// <summary>
    /// Compares one vector to another and returns whether this vector is less than, greater than, or equal too the <paramref name="v"/>.
    /// </summary>
    /// <param name="v">The vector to compare to.</param>
    /// <returns>An integer indicating whether this vector is less than, greater than, or equal to <paramref name="v"/>.</returns>
    public readonly int CompareTo(in IntVector4 v)
    {
        // Ordering is lexicographic: X decides first, then Y, Z and W only break ties. For
        // example, (1,9,9,9) sorts before (2,0,0,0). Sorted collections depend on this order, so
        // reordering these checks changes their sort order.
        var r = X.CompareTo(v.X);
        if (r != 0)
            return r;
        r = Y.CompareTo(v.Y);
        if (r != 0)
            return r;
        r = Z.CompareTo(v.Z);
        if (r != 0)
            return r;
        return W.CompareTo(v.W);
    }

    int IComparable<IntVector4>.CompareTo(IntVector4 other) => CompareTo(in other);

    /// <summary>
    /// Returns the hash code of the current instance.
    /// </summary>
    /// <returns>An int representing the hash code of the current instance.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly override int GetHashCode()
    {
        // This is the usual 17/23 multiply-and-add combiner. Arithmetic is unchecked by default,
        // so large products wrap instead of throwing. The zero vector hashes to 17 * 23^4 =
        // 4757297. Component order matters, so (1,2,0,0) and (2,1,0,0) get different hashes. Equal
        // vectors always give equal hashes, which keeps this consistent with Equals.
        int hash = 17;
        hash = hash * 23 + X.GetHashCode();
        hash = hash * 23 + Y.GetHashCode();
        hash = hash * 23 + Z.GetHashCode();
        hash = hash * 23 + W.GetHashCode();
        return hash;
    }

    /// <summary>
    /// Computes the reflection vector given a normal for a plane.
    /// </summary>
    /// <param name="normal">The normal of the plane to reflect over.</param>
    /// <returns>The reflection vector.</returns>
    public readonly IntVector4 Reflect(in IntVector4 normal)
    {
        // The formula is v - 2(v·n)n. It only gives a true mirror image when the normal has length
        // 1. For v = (3,4,0,0) and n = (1,0,0,0), the dot is 3 and the result is (-3,4,0,0). With
        // n = (2,0,0,0), the dot is 6 and X becomes 3 - 24 = -21.
        var dot = Dot(in normal);
        return new IntVector4(X - (2 * dot * normal.X), Y - (2 * dot * normal.Y), Z - (2 * dot * normal.Z), W - (2 * dot * normal.W));
    }

    /// <summary>
    /// Computes the inner product (dot product) of two vectors.
    /// </summary>
    /// <remarks>A.X * B.X + A.Y * B.Y + A.Z * B.Z + A.W * B.W</remarks>
    /// <param name="v">The vector to compute with.</param>
    /// <returns>The inner (dot) product of the two vectors.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int Dot(in IntVector4 v) => X * v.X + Y * v.Y + Z * v.Z + W * v.W;

    /// <summary>
    /// Computes the Manhattan distance between two vectors. This is the distance of
    /// making only horizontal and vertical movements.
    /// </summary>
    /// <param name="v">The other vector.</param>
    /// <returns>The Manhattan distance.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int ManhattanDistanceTo(in IntVector4 v) => Mathx.Abs(X - v.X) + Mathx.Abs(Y - v.Y) + Mathx.Abs(Z - v.Z) + Mathx.Abs(W - v.W);

    /// <summary>
    /// Returns the string representation of this instance.
    /// </summary>
    public readonly override string ToString() =>
        $"{{X={X}, Y={Y}, Z={Z}, W={W}}}";

    /// <summary>
    /// Returns the string representation of this instance.
    /// </summary>
    public readonly string ToString(string format) =>
        $"{{X={X.ToString(format)}, Y={Y.ToString(format)}, Z={Z.ToString(format)}, W={W.ToString(format)}}}";

    /// <summary>
    /// Returns the string representation of this instance.
    /// </summary>
    public readonly string ToString(IFormatProvider provider) =>
        $"{{X={X.ToString(provider)}, Y={Y.ToString(provider)}, Z={Z.ToString(provider)}, W={W.ToString(provider)}}}";

    /// <summary>
    /// Returns the string representation of this instance.
    /// </summary>
    public readonly string ToString(string format, IFormatProvider provider) =>
        $"{{X={X.ToString(format, provider)}, Y={Y.ToString(format, provider)}, Z={Z.ToString(format, provider)}, W={W.ToString(format, provider)}}}";

    readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // A list node stores the components by position "0".."3". Any other node goes through
        // reflective writing of the [Serialize] fields, which stores them by name. The reader
        // accepts both shapes.
        if (node is OTListNode)
        {
            // The index order here must match the listNode[0..3] reads in the text reader, or
            // components swap on load.
            s.WriteToPath(node, "0", X, WriteFlags.None, null, member);
            s.WriteToPath(node, "1", Y, WriteFlags.None, null, member);
            s.WriteToPath(node, "2", Z, WriteFlags.None, null, member);
            s.WriteToPath(node, "3", W, WriteFlags.None, null, member);
        }
        else
        {
            s.ReflectiveWrite(node, this, null, member);
        }
    }

    readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // The binary layout is four 32-bit ints in X, Y, Z, W order, 16 bytes in all. BinaryWriter
        // writes them little-endian. The binary reader consumes the same four values in the same
        // order, so the two must change together.
        writer.Write(X);
        writer.Write(Y);
        writer.Write(Z);
        writer.Write(W);
    }

    readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // The data writer is disposed at the end of the method by the using declaration. Its write
        // order must match the ReadInt32 order in the matching reader.
        using var writer = node.GetDataWriter();
        writer.Write(X);
        writer.Write(Y);
        writer.Write(Z);
        writer.Write(W);
    }

    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // A group node is read by the field names X, Y, Z and W. A list node is read by positions
        // 0 to 3. Any other node shape is rejected with an exception that names the node path.
        if (source is OTGroupNode groupNode)
        {
            // Fields are assigned one at a time. If a later read throws, the earlier components
            // have already been overwritten.
            X = s.Read<int>(groupNode["X"], member: member);
            Y = s.Read<int>(groupNode["Y"], member: member);
            Z = s.Read<int>(groupNode["Z"], member: member);
            W = s.Read<int>(groupNode["W"], member: member);
        }
        else if (source is OTListNode listNode)
        {
            X = s.Read<int>(listNode[0], member: member);
            Y = s.Read<int>(listNode[1], member: member);
            Z = s.Read<int>(listNode[2], member: member);
            W = s.Read<int>(listNode[3], member: member);
        }
        else
        {
            throw new DeserializeException($"Cannot deserialize an {nameof(IntVector4)} from the node at path \"{source.PathWithFile}\".");
        }
    }

    void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // This mirrors the binary writer: four Int32 values in X, Y, Z, W order. A stream with
        // fewer than 16 bytes left fails partway through, leaving the earlier components already
        // set.
        X = source.ReadInt32();
        Y = source.ReadInt32();
        Z = source.ReadInt32();
        W = source.ReadInt32();
    }

    void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // The reader is disposed at the end of the method. The read order must match the order
        // used by the object-bits writer.
        using var reader = source.GetDataReader();
        X = reader.ReadInt32();
        Y = reader.ReadInt32();
        Z = reader.ReadInt32();
        W = reader.ReadInt32();
    }

    /// <summary>
    /// Applies a modification function based on the value of this instance and a given value.
    /// </summary>
    /// <param name="value">Value to use.</param>
    /// <param name="func">The function that accept the value and a corresponding component from the instance value.</param>
    /// <returns>The modified value instance.</returns>
    public IntVector4 Modify(int value, Func<int, int, int> func)
    {
        // The work is done on a copy, so this instance is never changed. The component is passed
        // as func's first argument and value as its second. With func = (a, b) => a - b and value
        // 1, (5,5,5,5) becomes (4,4,4,4).
        var v = this;
        v.X = func(v.X, value);
        v.Y = func(v.Y, value);
        v.Z = func(v.Z, value);
        v.W = func(v.W, value);
        return v;
    }

    /// <summary>
    /// Applies a modification function based on the value of this instance and a given value.
    /// </summary>
    /// <param name="value">Value to use.</param>
    /// <param name="func">The function that accepts a left value and right value. The left value is the value of this instance. The right value is the <paramref name="value"/>.</param>
    /// <returns>The modified value instance.</returns>
    public IntVector4 Modify(in IntVector4 value, Func<int, int, int> func)
    {
        // The work is done on a copy, so this instance is unchanged. The left argument comes from
        // this vector and the right from value, matched component by component.
        var v = this;
        v.X = func(v.X, value.X);
        v.Y = func(v.Y, value.Y);
        v.Z = func(v.Z, value.Z);
        v.W = func(v.W, value.W);
        return v;
    }

    /// <summary>
    /// Applies a modification function based on the components of the given vectors.
    /// </summary>
    /// <param name="lhs">Value to use as the left hand side value.</param>
    /// <param name="rhs">Value to use as the right hand side value.</param>
    /// <param name="func">The function that accept a left and right component values.</param>
    /// <returns>The modified value instance.</returns>
    public static IntVector4 Modify(in IntVector4 lhs, in IntVector4 rhs, Func<int, int, int> func)
    {
        // Starting from a copy of lhs only sets the struct up. Every component is then overwritten
        // with func(lhs, rhs).
        var v = lhs;
        v.X = func(lhs.X, rhs.X);
        v.Y = func(lhs.Y, rhs.Y);
        v.Z = func(lhs.Z, rhs.Z);
        v.W = func(lhs.W, rhs.W);
        return v;
    }

    /// <summary>
    /// Returns a new vector containing the smallest components of the specified vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector.</param>
    /// <returns>The new vector containing the smallest components.</returns>
    public static IntVector4 Min(in IntVector4 a, in IntVector4 b)
    {
        // Min is taken per component, so the result can match neither input.
        // Min((1,5,0,0),(3,2,0,0)) is (1,2,0,0).
        return new IntVector4(Mathx.Min(a.X, b.X), Mathx.Min(a.Y, b.Y), Mathx.Min(a.Z, b.Z), Mathx.Min(a.W, b.W));
    }

    /// <summary>
    /// Returns a new vector containing the largest components of the specified vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector.</param>
    /// <returns>The new vector containing the largest components.</returns>
    public static IntVector4 Max(in IntVector4 a, in IntVector4 b)
    {
        // Max is taken per component, so Max((1,5,0,0),(3,2,0,0)) is (3,5,0,0).
        return new IntVector4(Mathx.Max(a.X, b.X), Mathx.Max(a.Y, b.Y), Mathx.Max(a.Z, b.Z), Mathx.Max(a.W, b.W));
    }

    /// <summary>
    /// Linearly interpolates from one vector to another.
    /// </summary>
    /// <param name="from">Vector to start interpolation from.</param>
    /// <param name="to">Vector to stop interpolation at.</param>
    /// <param name="t">[0-1] Percentage in float between the two vectors.</param>
    /// <returns>Interpolated vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 Lerp(in IntVector4 from, in IntVector4 to, double t)
    {
        // t is clamped to [0,1], so values outside that range return an endpoint instead of
        // extrapolating. Each step is cast back to int, which truncates toward zero. Going from 0
        // to 10 at t = 0.25 gives 2, not 3. Going from 0 to -10 at t = 0.25 gives -2.
        t = Mathx.Min(Mathx.Max(t, 0d), 1d);
        return new IntVector4(
            from.X + (int)((to.X - from.X) * t),
            from.Y + (int)((to.Y - from.Y) * t),
            from.Z + (int)((to.Z - from.Z) * t),
            from.W + (int)((to.W - from.W) * t));
    }

    #region Operators
    /// <summary>
    /// Check whether two vectors are equal to each other.
    /// </summary>
    /// <param name="v1">First vector to check.</param>
    /// <param name="v2">Second vector to check.</param>
    /// <returns>True if the vectors are equal, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(in IntVector4 v1, in IntVector4 v2) => v1.X == v2.X && v1.Y == v2.Y && v1.Z == v2.Z && v1.W == v2.W;

    /// <summary>
    /// Check whether two vectors are not equal to each other.
    /// </summary>
    /// <param name="v1">First vector to check.</param>
    /// <param name="v2">Second vector to check.</param>
    /// <returns>True if the vectors are not equal, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(in IntVector4 v1, in IntVector4 v2) => v1.X != v2.X || v1.Y != v2.Y || v1.Z != v2.Z || v1.W != v2.W;

    /// <summary>
    /// Adds two vectors.
    /// </summary>
    /// <param name="v1">First vector to be added.</param>
    /// <param name="v2">Second vector to be added.</param>
    /// <returns>Sum of the two vectors: {X = v1.X + v2.X, Y = v1.Y + v2.Y, Z = v1.Z + v2.Z, W = v1.W + v2.W}.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator +(in IntVector4 v1, in IntVector4 v2) => new IntVector4(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z, v1.W + v2.W);

    /// <summary>
    /// Subtracts two vectors.
    /// </summary>
    /// <param name="v1">Vector being subtracted from.</param>
    /// <param name="v2">Vector to subtract.</param>
    /// <returns>Resultant vector: {X = v1.X - v2.X, Y = v1.Y - v2.Y, Z = v1.Z - v2.Z, W = v1.W - v2.W}</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator -(in IntVector4 v1, in IntVector4 v2) => new IntVector4(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z, v1.W - v2.W);

    /// <summary>
    /// Negates a given vector.
    /// </summary>
    /// <param name="v">Vector to negate.</param>
    /// <returns>Resultant vector: {X = -v.X, Y = -v.Y, Z = -v.Z, W = -v.W}</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator -(in IntVector4 v) => new IntVector4(-v.X, -v.Y, -v.Z, -v.W);

    /// <summary>
    /// Negates a given vector.
    /// </summary>
    /// <param name="value">Vector to negate.</param>
    /// <returns>Resultant vector: {X = -v.X, Y = -v.Y, Z = -v.Z, W = -v.W}</returns>
    static IntVector4 IUnaryNegationOperators<IntVector4, IntVector4>.operator -(IntVector4 value) => -value;

    // The generic-math interfaces take their operands by value; these forward to the in-parameter
    // operators above and below.
    static bool IEqualityOperators<IntVector4, IntVector4, bool>.operator ==(IntVector4 left, IntVector4 right) => left == right;
    static bool IEqualityOperators<IntVector4, IntVector4, bool>.operator !=(IntVector4 left, IntVector4 right) => left != right;
    static IntVector4 IAdditionOperators<IntVector4, IntVector4, IntVector4>.operator +(IntVector4 left, IntVector4 right) => left + right;
    static IntVector4 ISubtractionOperators<IntVector4, IntVector4, IntVector4>.operator -(IntVector4 left, IntVector4 right) => left - right;
    static IntVector4 IMultiplyOperators<IntVector4, IntVector4, IntVector4>.operator *(IntVector4 left, IntVector4 right) => left * right;
    static IntVector4 IDivisionOperators<IntVector4, IntVector4, IntVector4>.operator /(IntVector4 left, IntVector4 right) => left / right;
    static IntVector4 IModulusOperators<IntVector4, IntVector4, IntVector4>.operator %(IntVector4 left, IntVector4 right) => left % right;
    static IntVector4 IMultiplyOperators<IntVector4, int, IntVector4>.operator *(IntVector4 left, int right) => left * right;
    static IntVector4 IDivisionOperators<IntVector4, int, IntVector4>.operator /(IntVector4 left, int right) => left / right;
    static IntVector4 IModulusOperators<IntVector4, int, IntVector4>.operator %(IntVector4 left, int right) => left % right;

    /// <summary>
    /// Multiplies two vectors.
    /// </summary>
    /// <param name="v1">First vector to be multiplied.</param>
    /// <param name="v2">Second vector to be multiplied.</param>
    /// <returns>Resultant vector: {X = v1.X * v2.X, Y = v1.Y * v2.Y, Z = v1.Z * v2.Z, W = v1.W * v2.W}.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator *(in IntVector4 v1, in IntVector4 v2) => new IntVector4(v1.X * v2.X, v1.Y * v2.Y, v1.Z * v2.Z, v1.W * v2.W);

    /// <summary>
    /// Divides the members of one vector with those of another.
    /// </summary>
    /// <param name="numerator">Vector used as the numerator.</param>
    /// <param name="denominator">Vector used as the denominator.</param>
    /// <returns>
    /// Resultant vector: {X = v.X / d.X, Y = v.Y / d.Y, Z = v.Z / d.Z, W = v.W / d.W}.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator /(in IntVector4 numerator, in IntVector4 denominator) => new IntVector4(numerator.X / denominator.X, numerator.Y / denominator.Y, numerator.Z / denominator.Z, numerator.W / denominator.W);

    /// <summary>
    /// Computes the remainder after dividing each member of one vector with those of another.
    /// </summary>
    /// <param name="numerator">Vector used as the numerator.</param>
    /// <param name="denominator">Vector used as the denominator.</param>
    /// <returns>
    /// Resultant vector: {X = v.X % d.X, Y = v.Y % d.Y, Z = v.Z % d.Z, W = v.W % d.W}.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator %(in IntVector4 numerator, in IntVector4 denominator) => new IntVector4(numerator.X % denominator.X, numerator.Y % denominator.Y, numerator.Z % denominator.Z, numerator.W % denominator.W);

    /// <summary>
    /// Multiplies a vector by a scalar factor.
    /// </summary>
    /// <param name="v">Vector to be multiplied.</param>
    /// <param name="factor">Scalar factor.</param>
    /// <returns>Resultant vector: {X = v.X * f, Y = v.Y * f, Z = v.Z * f, W = v.W * f}.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator *(in IntVector4 v, int factor) => new IntVector4(v.X * factor, v.Y * factor, v.Z * factor, v.W * factor);

    /// <summary>
    /// Multiplies a vector by a scalar factor.
    /// </summary>
    /// <param name="factor">Scalar factor.</param>
    /// <param name="v">Vector to be multiplied.</param>
    /// <returns>Resultant vector: {X = v.X * f, Y = v.Y * f, Z = v.Z * f, W = v.W * f}.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator *(int factor, in IntVector4 v) => new IntVector4(factor * v.X, factor * v.Y, factor * v.Z, factor * v.W);

    /// <summary>
    /// Divides a vector by a scalar factor.
    /// </summary>
    /// <param name="numerator">Vector used as the numerator.</param>
    /// <param name="denominator">Scalar factor.</param>
    /// <returns>Resultant vector: {X = v.X / f, Y = v.Y / f, Z = v.Z / f, W = v.W / f}.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator /(in IntVector4 numerator, int denominator) => new IntVector4(numerator.X / denominator, numerator.Y / denominator, numerator.Z / denominator, numerator.W / denominator);

    /// <summary>
    /// Divides a scalar factor by each component of a vector.
    /// </summary>
    /// <param name="numerator">Scalar factor.</param>
    /// <param name="denominator">Vector used as the denominator.</param>
    /// <returns>Resultant vector: {X = f / v.X, Y = f / v.Y, Z = f / v.Z, W = f / v.W}.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator /(int numerator, in IntVector4 denominator) => new IntVector4(numerator / denominator.X, numerator / denominator.Y, numerator / denominator.Z, numerator / denominator.W);

    /// <summary>
    /// Computes the remainder after dividing each member of one vector with a scalar value.
    /// </summary>
    /// <param name="numerator">Vector used as the numerator.</param>
    /// <param name="denominator">Scalar value used as the denominator.</param>
    /// <returns>
    /// Resultant vector: {X = v.X % f, Y = v.Y % f, Z = v.Z % f, W = v.W % f}.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator %(in IntVector4 numerator, int denominator) => new IntVector4(numerator.X % denominator, numerator.Y % denominator, numerator.Z % denominator, numerator.W % denominator);

    /// <summary>
    /// Computes the remainder after dividing a scalar value with each member of a vector.
    /// </summary>
    /// <param name="numerator">Scalar value used as the numerator.</param>
    /// <param name="denominator">Vector used as the denominator.</param>
    /// <returns>
    /// Resultant vector: {X = f % v.X, Y = f % v.Y, Z = f % v.Z, W = f % v.W}.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector4 operator %(int numerator, in IntVector4 denominator) => new IntVector4(numerator % denominator.X, numerator % denominator.Y, numerator % denominator.Z, numerator % denominator.W);

    /// <summary>
    /// Explicitly converts an integer vector into a vector.
    /// </summary>
    /// <param name="v">Integer vector to convert.</param>
    /// <returns>Resultant vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator IntVector2(in IntVector4 v) => new IntVector2(v.X, v.Y);

    /// <summary>
    /// Implicitly converts an integer vector into a vector.
    /// </summary>
    /// <param name="v">Integer vector to convert.</param>
    /// <returns>Resultant vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator IntVector4(in IntVector2 v) => new IntVector4(v.X, v.Y, 0, 0);

    /// <summary>
    /// Explicitly converts an integer vector into a vector.
    /// </summary>
    /// <param name="v">Integer vector to convert.</param>
    /// <returns>Resultant vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator IntVector3(in IntVector4 v) => new IntVector3(v.X, v.Y, v.Z);

    /// <summary>
    /// Implicitly converts an integer vector into a vector.
    /// </summary>
    /// <param name="v">Integer vector to convert.</param>
    /// <returns>Resultant vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator IntVector4(in IntVector3 v) => new IntVector4(v.X, v.Y, v.Z, 0);

    /// <summary>
    /// Implicitly converts an integer vector into a vector.
    /// </summary>
    /// <param name="v">Integer vector to convert.</param>
    /// <returns>Resultant vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Vector4(in IntVector4 v) => new Vector4(v.X, v.Y, v.Z, v.W);

    /// <summary>
    /// Explicitly converts a vector into an integer vector.
    /// </summary>
    /// <param name="v">vector to convert.</param>
    /// <returns>Resultant integer vector vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator IntVector4(in Vector4 v) => new IntVector4((int)v.X, (int)v.Y, (int)v.Z, (int)v.W);

    /// <summary>
    /// Converts this type into a <see cref="ValueTuple{T1, T2, T3, T4}"/> with its
    /// <see cref="X"/>, <see cref="Y"/>, <see cref="Z"/>, and <see cref="W"/> as its values.
    /// </summary>
    /// <param name="v">The vector instance.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator (int x, int y, int z, int w)(in IntVector4 v) => (v.X, v.Y, v.Z, v.W);

    /// <summary>
    /// Converts this type from a <see cref="ValueTuple{T1, T2, T3, T4}"/> with the value of
    /// <see cref="ValueTuple{T1, T2, T3, T4}.Item1"/> set to <see cref="X"/>,
    /// <see cref="ValueTuple{T1, T2, T3, T4}.Item2"/> set to <see cref="Y"/>,
    /// <see cref="ValueTuple{T1, T2, T3, T4}.Item3"/> set to <see cref="Z"/>, and
    /// <see cref="ValueTuple{T1, T2, T3, T4}.Item4"/> set to the <see cref="W"/>
    /// </summary>
    /// <param name="tuple">The tuple instance.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator IntVector4(in (int x, int y, int z, int w) tuple) => new IntVector4(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4);

    /// <summary>
    /// Converts this type into a <see cref="TVector4{T}"/> restricted to <see cref="int"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator TVector4<int>(in IntVector4 v) => new TVector4<int>(v.X, v.Y, v.Z, v.W);

    /// <summary>
    /// Converts this type from a <see cref="TVector4{T}"/> restricted to <see cref="int"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator IntVector4(in TVector4<int> v) => new IntVector4(v.X, v.Y, v.Z, v.W);

    #endregion

    readonly EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
    {
        // Inline form factor means the editor draws the four fields in place instead of opening a
        // separate panel.
        return EditorFormFactor.Inline;
    }

    // Fields are laid out in two rows, X|Y and then Z|W, each field taking 50% of its row width.
    // Labels are fixed at 24 units. Both rows receive the read-only flag from flags.
    object? IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
    {
        using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0), EditorHelpers.ReadOnly(flags)))
        {
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
            {
                gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                // The edit field writes straight into the field through ref. Because this is a
                // struct, the change reaches the caller only through the returned value.
                gui.Int32EditField(ref X);
            }
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
            {
                gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                gui.Int32EditField(ref Y);
            }
        }
        using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0), EditorHelpers.ReadOnly(flags)))
        {
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
            {
                gui.Label("Z:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                gui.Int32EditField(ref Z);
            }
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
            {
                gui.Label("W:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                gui.Int32EditField(ref W);
            }
        }
        // The edited copy is returned boxed, so the caller must store the result back for the edit
        // to take effect.
        return this;
    }
}
