using System;
using System.Collections.Generic;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.SourceGenerators;
using System.Runtime.CompilerServices;
using System.Text;

namespace Ixmeno.Geometry;

/// <summary>
/// An arbitrary 4D vector.
/// <para>Components of this vector can be rearranged using property names. For example, the .xyz sub-vector can be retrieved via the .XYZ property. For more info, see swizzle.</para>
/// </summary>
/// <typeparam name="T">The type of data used for the components.</typeparam>
[ReflectiveSerialization( Explicit = true ), ReflectivePortableHashing( Explicit = true )]
[GenerateSwizzles( new[] { "X", "Y", "Z", "W" }, "TVector2<T>", new[] { "X", "Y" } ), GenerateSwizzles( new[] { "X", "Y", "Z", "W" }, "TVector3<T>", new[] { "X", "Y", "Z" } ), GenerateSwizzles( new[] { "X", "Y", "Z", "W" }, "TVector4<T>", new[] { "X", "Y", "Z", "W" } )]
public struct TVector4<T> : IObjectTextSerializable, IObjectTextContentDeserializable, IEquatable<TVector4<T>>
{
    #region Constructors

    // The component order X, Y, Z, W is relied on by the positional list format, Deconstruct, the
    // hash and every constructor. A default TVector4<T> holds default(T) in all four components:
    // zero for numeric T, null for reference T. The fields are public and mutable, so the swizzle
    // setters and ReadContentFrom change the vector in place.
    [Serialize( InheritMember = true ), PortableHash]
    public T X;

    [Serialize( InheritMember = true ), PortableHash]
    public T Y;

    [Serialize( InheritMember = true ), PortableHash]
    public T Z;

    // W is last in every ordered form: list index 3, the fourth Deconstruct output and the final
    // term of the hash.
    [Serialize( InheritMember = true ), PortableHash]
    public T W;
    /// <summary>
    /// Creates a new <see cref="TVector4{T}" />.
    /// </summary>
    /// <param name="X">The x component.</param>
    /// <param name="Y">The y component.</param>
    /// <param name="Z">The z component.</param>
    /// <param name="W">The w component.</param>
    public TVector4( T X, T Y, T Z, T W )
    {
        // The parameters share the field names, so this. is required. Without it each line would
        // assign the parameter to itself and the field would never be set. Every other constructor
        // forwards to this one.
        this.X = X;
        this.Y = Y;
        this.Z = Z;
        this.W = W;
    }

    /// <summary>
    /// Creates a new <see cref="TVector4{T}" /> using a single value for all components.
    /// </summary>
    /// <param name="xyzw">The value to use for all components.</param>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public TVector4( T xyzw ) : this( xyzw, xyzw, xyzw, xyzw ) { }

    /// <summary>
    /// Creates a new <see cref="TVector4{T}" />.
    /// </summary>
    /// <param name="xy">The x and y components.</param>
    /// <param name="z">The z component.</param>
    /// <param name="w">The w component.</param>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public TVector4( in TVector2<T> xy, T z, T w ) : this( xy.X, xy.Y, z, w ) { }

    /// <summary>
    /// Creates a new <see cref="TVector4{T}" />.
    /// </summary>
    /// <param name="x">The x component.</param>
    /// <param name="yz">The y and z components.</param>
    /// <param name="w">The w component.</param>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public TVector4( T x, in TVector2<T> yz, T w ) : this( x, yz.X, yz.Y, w ) { }

    /// <summary>
    /// Creates a new <see cref="TVector4{T}" />.
    /// </summary>
    /// <param name="x">The x component.</param>
    /// <param name="y">The y component.</param>
    /// <param name="zw">The z and w components.</param>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public TVector4( T x, T y, in TVector2<T> zw ) : this( x, y, zw.X, zw.Y ) { }

    /// <summary>
    /// Creates a new <see cref="TVector4{T}" />.
    /// </summary>
    /// <param name="xyz">The x, y, and z components.</param>
    /// <param name="w">The w component.</param>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public TVector4( in TVector3<T> xyz, T w ) : this( xyz.X, xyz.Y, xyz.Z, w ) { }

    /// <summary>
    /// Creates a new <see cref="TVector4{T}" />.
    /// </summary>
    /// <param name="x">The x component.</param>
    /// <param name="yzw">The y, z, and w components.</param>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public TVector4( T x, in TVector3<T> yzw ) : this( x, yzw.X, yzw.Y, yzw.Z ) { }

    /// <summary>
    /// Creates a new <see cref="TVector4{T}" />.
    /// </summary>
    /// <param name="xy">The x and y components.</param>
    /// <param name="zw">The z and w components.</param>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public TVector4( in TVector2<T> xy, in TVector2<T> zw ) : this( xy.X, xy.Y, zw.X, zw.Y ) { }

    #endregion

    #region Serialization/Deserialization

    // Writes the vector as a positional list when the target node is a list, and through the
    // reflective writer for any other node. Being readonly, it cannot change the vector while
    // writing it. A node written here loads again only if it is a group or a list, since
    // ReadContentFrom throws on every other kind.
    readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo( ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, System.Reflection.MemberInfo? member )
    {
        // The list check comes first, so every other node kind, groups included, takes the
        // reflective branch.
        if ( node is OTListNode list )
        {
            // The keys "0" to "3" are positions and must keep matching list[0] to list[3] in
            // ReadContentFrom. Reordering these calls or their keys would swap components on the
            // next load. For example, (1, 2, 3, 4) is written as 0 → 1, 1 → 2, 2 → 3, 3 → 4.
            s.WriteToPath( list, "0", X, member: member );
            s.WriteToPath( list, "1", Y, member: member );
            s.WriteToPath( list, "2", Z, member: member );
            s.WriteToPath( list, "3", W, member: member );
        }
        else
        {
            // The whole vector is passed to the reflective writer together with the member it
            // belongs to.
            s.ReflectiveWrite( node, this, member: member );
        }
    }

    // Not readonly, because it overwrites all four fields in place. On a struct the change only
    // lands on the storage the call runs on. Casting a local vector to the interface boxes a copy,
    // so calling this through that reference updates the box and leaves the local unchanged. The
    // caller has to read the result back from the same instance it called.
    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom( ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, System.Reflection.MemberInfo? member )
    {
        // Groups are read by the keys "X", "Y", "Z" and "W", one key per component, and each value
        // is read as T.
        if ( source is OTGroupNode group )
        {
            // Fields are assigned one at a time as they are read. If a later read throws, the
            // components before it already hold the new values and the rest keep their old ones.
            X = s.Read<T>( group["X"], member: member );
            Y = s.Read<T>( group["Y"], member: member );
            Z = s.Read<T>( group["Z"], member: member );
            W = s.Read<T>( group["W"], member: member );
        }
        else if ( source is OTListNode list )
        {
            // Lists are read by position: entry 0 is X, 1 is Y, 2 is Z and 3 is W, the same order
            // WriteTo writes. Entries past index 3 are never read.
            X = s.Read<T>( list[0], member: member );
            Y = s.Read<T>( list[1], member: member );
            Z = s.Read<T>( list[2], member: member );
            W = s.Read<T>( list[3], member: member );
        }
        else
        {
            // Any node that is neither a group nor a list is rejected. PathWithFile goes into the
            // message so the node can be found in its file. No field has been touched on this
            // path.
            throw new Serialization.DeserializeException( $"Unable to deserialize a TVector4 from ObjectText node at path \"{source.PathWithFile}\"." );
        }
    }

    #endregion

    #region Swizzles

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XX" /> ("xx").
    /// </summary>
    public readonly TVector2<T> XX
    {
        // Get-only because the name repeats a component. A setter would have to store two values
        // into one field. Only accessors whose letters are all different can be assigned. On (1,
        // 2, 3, 4), XX is (1, 1).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XY" /> ("xy").
    /// </summary>
    public TVector2<T> XY
    {
        // A readonly get can be used on readonly fields and in parameters without the compiler
        // making a defensive copy of the vector. The result is a new TVector2, so changing it
        // leaves this vector alone.
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Y );
        // The setter maps by position: value.X goes to the first named component and value.Y to
        // the second. The right side is built into its own vector before any field is written, so
        // v.XY = v.YX on (1, 2, 3, 4) gives (2, 1, 3, 4). The assignment only compiles on a
        // variable, field or array element, not on a copy returned by a property or method.
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Y = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZ" /> ("xz").
    /// </summary>
    public TVector2<T> XZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Z );
        // value.Y lands in Z. On (1, 2, 3, 4), XZ = (7, 8) gives (7, 2, 8, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Z = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XW" /> ("xw").
    /// </summary>
    public TVector2<T> XW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, W );
        // On (1, 2, 3, 4), XW = (7, 8) gives (7, 2, 3, 8), leaving Y and Z as they were.
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; W = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YX" /> ("yx").
    /// </summary>
    public TVector2<T> YX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, X );
        // The order is reversed: value.X goes to Y and value.Y to X. So on (1, 2, 3, 4), YX = (7,
        // 8) gives (8, 7, 3, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; X = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YY" /> ("yy").
    /// </summary>
    public readonly TVector2<T> YY
    {
        // Repeated letter, so get-only. On (1, 2, 3, 4) it is (2, 2).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZ" /> ("yz").
    /// </summary>
    public TVector2<T> YZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, Z );
        // On (1, 2, 3, 4), YZ = (7, 8) gives (1, 7, 8, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; Z = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YW" /> ("yw").
    /// </summary>
    public TVector2<T> YW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, W );
        // On (1, 2, 3, 4), YW = (7, 8) gives (1, 7, 3, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; W = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZX" /> ("zx").
    /// </summary>
    public TVector2<T> ZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, X );
        // Z takes value.X and X takes value.Y. On (1, 2, 3, 4), ZX = (7, 8) gives (8, 2, 7, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; X = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZY" /> ("zy").
    /// </summary>
    public TVector2<T> ZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, Y );
        // On (1, 2, 3, 4), ZY = (7, 8) gives (1, 8, 7, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; Y = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZ" /> ("zz").
    /// </summary>
    public readonly TVector2<T> ZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZW" /> ("zw").
    /// </summary>
    public TVector2<T> ZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, W );
        // On (1, 2, 3, 4), ZW = (7, 8) gives (1, 2, 7, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; W = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WX" /> ("wx").
    /// </summary>
    public TVector2<T> WX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, X );
        // W takes value.X and X takes value.Y. On (1, 2, 3, 4), WX = (7, 8) gives (8, 2, 3, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; X = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WY" /> ("wy").
    /// </summary>
    public TVector2<T> WY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Y );
        // On (1, 2, 3, 4), WY = (7, 8) gives (1, 8, 3, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Y = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZ" /> ("wz").
    /// </summary>
    public TVector2<T> WZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Z );
        // On (1, 2, 3, 4), WZ = (7, 8) gives (1, 2, 8, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Z = value.Y; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WW" /> ("ww").
    /// </summary>
    public readonly TVector2<T> WW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXX" /> ("xxx").
    /// </summary>
    public readonly TVector3<T> XXX
    {
        // Three-letter accessors follow the same rule: any repeated letter makes them read-only.
        // On (1, 2, 3, 4), XXX is (1, 1, 1).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXY" /> ("xxy").
    /// </summary>
    public readonly TVector3<T> XXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXZ" /> ("xxz").
    /// </summary>
    public readonly TVector3<T> XXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXW" /> ("xxw").
    /// </summary>
    public readonly TVector3<T> XXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYX" /> ("xyx").
    /// </summary>
    public readonly TVector3<T> XYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYY" /> ("xyy").
    /// </summary>
    public readonly TVector3<T> XYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYZ" /> ("xyz").
    /// </summary>
    public TVector3<T> XYZ
    {
        // Reading drops W: on (1, 2, 3, 4) the result is (1, 2, 3).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Y, Z );
        // W is left untouched. On (1, 2, 3, 4), XYZ = (7, 8, 9) gives (7, 8, 9, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Y = value.Y; Z = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYW" /> ("xyw").
    /// </summary>
    public TVector3<T> XYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Y, W );
        // value.Z lands in W and Z is left alone. On (1, 2, 3, 4), XYW = (7, 8, 9) gives (7, 8, 3,
        // 9).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Y = value.Y; W = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZX" /> ("xzx").
    /// </summary>
    public readonly TVector3<T> XZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZY" /> ("xzy").
    /// </summary>
    public TVector3<T> XZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Z, Y );
        // On (1, 2, 3, 4), XZY = (7, 8, 9) gives (7, 9, 8, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Z = value.Y; Y = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZZ" /> ("xzz").
    /// </summary>
    public readonly TVector3<T> XZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZW" /> ("xzw").
    /// </summary>
    public TVector3<T> XZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Z, W );
        // On (1, 2, 3, 4), XZW = (7, 8, 9) gives (7, 2, 8, 9).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Z = value.Y; W = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWX" /> ("xwx").
    /// </summary>
    public readonly TVector3<T> XWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWY" /> ("xwy").
    /// </summary>
    public TVector3<T> XWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, W, Y );
        // On (1, 2, 3, 4), XWY = (7, 8, 9) gives (7, 9, 3, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; W = value.Y; Y = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWZ" /> ("xwz").
    /// </summary>
    public TVector3<T> XWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, W, Z );
        // On (1, 2, 3, 4), XWZ = (7, 8, 9) gives (7, 2, 9, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; W = value.Y; Z = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWW" /> ("xww").
    /// </summary>
    public readonly TVector3<T> XWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXX" /> ("yxx").
    /// </summary>
    public readonly TVector3<T> YXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXY" /> ("yxy").
    /// </summary>
    public readonly TVector3<T> YXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXZ" /> ("yxz").
    /// </summary>
    public TVector3<T> YXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, X, Z );
        // On (1, 2, 3, 4), YXZ = (7, 8, 9) gives (8, 7, 9, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; X = value.Y; Z = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXW" /> ("yxw").
    /// </summary>
    public TVector3<T> YXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, X, W );
        // On (1, 2, 3, 4), YXW = (7, 8, 9) gives (8, 7, 3, 9).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; X = value.Y; W = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYX" /> ("yyx").
    /// </summary>
    public readonly TVector3<T> YYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYY" /> ("yyy").
    /// </summary>
    public readonly TVector3<T> YYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYZ" /> ("yyz").
    /// </summary>
    public readonly TVector3<T> YYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYW" /> ("yyw").
    /// </summary>
    public readonly TVector3<T> YYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZX" /> ("yzx").
    /// </summary>
    public TVector3<T> YZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, Z, X );
        // The components are rotated: on (1, 2, 3, 4), YZX = (7, 8, 9) gives (9, 7, 8, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; Z = value.Y; X = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZY" /> ("yzy").
    /// </summary>
    public readonly TVector3<T> YZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZZ" /> ("yzz").
    /// </summary>
    public readonly TVector3<T> YZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZW" /> ("yzw").
    /// </summary>
    public TVector3<T> YZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, Z, W );
        // X is left untouched. On (1, 2, 3, 4), YZW = (7, 8, 9) gives (1, 7, 8, 9).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; Z = value.Y; W = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWX" /> ("ywx").
    /// </summary>
    public TVector3<T> YWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, W, X );
        // On (1, 2, 3, 4), YWX = (7, 8, 9) gives (9, 7, 3, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; W = value.Y; X = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWY" /> ("ywy").
    /// </summary>
    public readonly TVector3<T> YWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWZ" /> ("ywz").
    /// </summary>
    public TVector3<T> YWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, W, Z );
        // On (1, 2, 3, 4), YWZ = (7, 8, 9) gives (1, 7, 9, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; W = value.Y; Z = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWW" /> ("yww").
    /// </summary>
    public readonly TVector3<T> YWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXX" /> ("zxx").
    /// </summary>
    public readonly TVector3<T> ZXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXY" /> ("zxy").
    /// </summary>
    public TVector3<T> ZXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, X, Y );
        // On (1, 2, 3, 4), ZXY = (7, 8, 9) gives (8, 9, 7, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; X = value.Y; Y = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXZ" /> ("zxz").
    /// </summary>
    public readonly TVector3<T> ZXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXW" /> ("zxw").
    /// </summary>
    public TVector3<T> ZXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, X, W );
        // On (1, 2, 3, 4), ZXW = (7, 8, 9) gives (8, 2, 7, 9).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; X = value.Y; W = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYX" /> ("zyx").
    /// </summary>
    public TVector3<T> ZYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, Y, X );
        // Reversed order: on (1, 2, 3, 4), ZYX = (7, 8, 9) gives (9, 8, 7, 4).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; Y = value.Y; X = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYY" /> ("zyy").
    /// </summary>
    public readonly TVector3<T> ZYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYZ" /> ("zyz").
    /// </summary>
    public readonly TVector3<T> ZYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYW" /> ("zyw").
    /// </summary>
    public TVector3<T> ZYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, Y, W );
        // On (1, 2, 3, 4), ZYW = (7, 8, 9) gives (1, 8, 7, 9).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; Y = value.Y; W = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZX" /> ("zzx").
    /// </summary>
    public readonly TVector3<T> ZZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZY" /> ("zzy").
    /// </summary>
    public readonly TVector3<T> ZZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZZ" /> ("zzz").
    /// </summary>
    public readonly TVector3<T> ZZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZW" /> ("zzw").
    /// </summary>
    public readonly TVector3<T> ZZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWX" /> ("zwx").
    /// </summary>
    public TVector3<T> ZWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, W, X );
        // On (1, 2, 3, 4), ZWX = (7, 8, 9) gives (9, 2, 7, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; W = value.Y; X = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWY" /> ("zwy").
    /// </summary>
    public TVector3<T> ZWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, W, Y );
        // On (1, 2, 3, 4), ZWY = (7, 8, 9) gives (1, 9, 7, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; W = value.Y; Y = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWZ" /> ("zwz").
    /// </summary>
    public readonly TVector3<T> ZWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWW" /> ("zww").
    /// </summary>
    public readonly TVector3<T> ZWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXX" /> ("wxx").
    /// </summary>
    public readonly TVector3<T> WXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXY" /> ("wxy").
    /// </summary>
    public TVector3<T> WXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, X, Y );
        // On (1, 2, 3, 4), WXY = (7, 8, 9) gives (8, 9, 3, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; X = value.Y; Y = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXZ" /> ("wxz").
    /// </summary>
    public TVector3<T> WXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, X, Z );
        // On (1, 2, 3, 4), WXZ = (7, 8, 9) gives (8, 2, 9, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; X = value.Y; Z = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXW" /> ("wxw").
    /// </summary>
    public readonly TVector3<T> WXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYX" /> ("wyx").
    /// </summary>
    public TVector3<T> WYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Y, X );
        // On (1, 2, 3, 4), WYX = (7, 8, 9) gives (9, 8, 3, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Y = value.Y; X = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYY" /> ("wyy").
    /// </summary>
    public readonly TVector3<T> WYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYZ" /> ("wyz").
    /// </summary>
    public TVector3<T> WYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Y, Z );
        // On (1, 2, 3, 4), WYZ = (7, 8, 9) gives (1, 8, 9, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Y = value.Y; Z = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYW" /> ("wyw").
    /// </summary>
    public readonly TVector3<T> WYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZX" /> ("wzx").
    /// </summary>
    public TVector3<T> WZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Z, X );
        // On (1, 2, 3, 4), WZX = (7, 8, 9) gives (9, 2, 8, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Z = value.Y; X = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZY" /> ("wzy").
    /// </summary>
    public TVector3<T> WZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Z, Y );
        // On (1, 2, 3, 4), WZY = (7, 8, 9) gives (1, 9, 8, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Z = value.Y; Y = value.Z; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZZ" /> ("wzz").
    /// </summary>
    public readonly TVector3<T> WZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZW" /> ("wzw").
    /// </summary>
    public readonly TVector3<T> WZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWX" /> ("wwx").
    /// </summary>
    public readonly TVector3<T> WWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWY" /> ("wwy").
    /// </summary>
    public readonly TVector3<T> WWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWZ" /> ("wwz").
    /// </summary>
    public readonly TVector3<T> WWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWW" /> ("www").
    /// </summary>
    public readonly TVector3<T> WWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXXX" /> ("xxxx").
    /// </summary>
    public readonly TVector4<T> XXXX
    {
        // Four-letter accessors return a new TVector4. As with the shorter ones, any repeated
        // letter makes them get-only, so only the 24 orderings of X, Y, Z and W have setters.
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXXY" /> ("xxxy").
    /// </summary>
    public readonly TVector4<T> XXXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXXZ" /> ("xxxz").
    /// </summary>
    public readonly TVector4<T> XXXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXXW" /> ("xxxw").
    /// </summary>
    public readonly TVector4<T> XXXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXYX" /> ("xxyx").
    /// </summary>
    public readonly TVector4<T> XXYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXYY" /> ("xxyy").
    /// </summary>
    public readonly TVector4<T> XXYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXYZ" /> ("xxyz").
    /// </summary>
    public readonly TVector4<T> XXYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXYW" /> ("xxyw").
    /// </summary>
    public readonly TVector4<T> XXYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXZX" /> ("xxzx").
    /// </summary>
    public readonly TVector4<T> XXZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXZY" /> ("xxzy").
    /// </summary>
    public readonly TVector4<T> XXZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXZZ" /> ("xxzz").
    /// </summary>
    public readonly TVector4<T> XXZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXZW" /> ("xxzw").
    /// </summary>
    public readonly TVector4<T> XXZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXWX" /> ("xxwx").
    /// </summary>
    public readonly TVector4<T> XXWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXWY" /> ("xxwy").
    /// </summary>
    public readonly TVector4<T> XXWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXWZ" /> ("xxwz").
    /// </summary>
    public readonly TVector4<T> XXWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XXWW" /> ("xxww").
    /// </summary>
    public readonly TVector4<T> XXWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, X, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYXX" /> ("xyxx").
    /// </summary>
    public readonly TVector4<T> XYXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYXY" /> ("xyxy").
    /// </summary>
    public readonly TVector4<T> XYXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYXZ" /> ("xyxz").
    /// </summary>
    public readonly TVector4<T> XYXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYXW" /> ("xyxw").
    /// </summary>
    public readonly TVector4<T> XYXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYYX" /> ("xyyx").
    /// </summary>
    public readonly TVector4<T> XYYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYYY" /> ("xyyy").
    /// </summary>
    public readonly TVector4<T> XYYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYYZ" /> ("xyyz").
    /// </summary>
    public readonly TVector4<T> XYYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYYW" /> ("xyyw").
    /// </summary>
    public readonly TVector4<T> XYYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYZX" /> ("xyzx").
    /// </summary>
    public readonly TVector4<T> XYZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYZY" /> ("xyzy").
    /// </summary>
    public readonly TVector4<T> XYZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYZZ" /> ("xyzz").
    /// </summary>
    public readonly TVector4<T> XYZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYZW" /> ("xyzw").
    /// </summary>
    public TVector4<T> XYZW
    {
        // Returns a copy equal to this vector.
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Y, Z, W );
        // The same as assigning the whole vector at once.
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Y = value.Y; Z = value.Z; W = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYWX" /> ("xywx").
    /// </summary>
    public readonly TVector4<T> XYWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYWY" /> ("xywy").
    /// </summary>
    public readonly TVector4<T> XYWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYWZ" /> ("xywz").
    /// </summary>
    public TVector4<T> XYWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Y, W, Z );
        // Swaps the last two places. XYWZ = (5, 6, 7, 8) gives (5, 6, 8, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Y = value.Y; W = value.Z; Z = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XYWW" /> ("xyww").
    /// </summary>
    public readonly TVector4<T> XYWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Y, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZXX" /> ("xzxx").
    /// </summary>
    public readonly TVector4<T> XZXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZXY" /> ("xzxy").
    /// </summary>
    public readonly TVector4<T> XZXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZXZ" /> ("xzxz").
    /// </summary>
    public readonly TVector4<T> XZXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZXW" /> ("xzxw").
    /// </summary>
    public readonly TVector4<T> XZXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZYX" /> ("xzyx").
    /// </summary>
    public readonly TVector4<T> XZYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZYY" /> ("xzyy").
    /// </summary>
    public readonly TVector4<T> XZYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZYZ" /> ("xzyz").
    /// </summary>
    public readonly TVector4<T> XZYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZYW" /> ("xzyw").
    /// </summary>
    public TVector4<T> XZYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Z, Y, W );
        // XZYW = (5, 6, 7, 8) gives (5, 7, 6, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Z = value.Y; Y = value.Z; W = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZZX" /> ("xzzx").
    /// </summary>
    public readonly TVector4<T> XZZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZZY" /> ("xzzy").
    /// </summary>
    public readonly TVector4<T> XZZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZZZ" /> ("xzzz").
    /// </summary>
    public readonly TVector4<T> XZZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZZW" /> ("xzzw").
    /// </summary>
    public readonly TVector4<T> XZZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZWX" /> ("xzwx").
    /// </summary>
    public readonly TVector4<T> XZWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZWY" /> ("xzwy").
    /// </summary>
    public TVector4<T> XZWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, Z, W, Y );
        // XZWY = (5, 6, 7, 8) gives (5, 8, 6, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; Z = value.Y; W = value.Z; Y = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZWZ" /> ("xzwz").
    /// </summary>
    public readonly TVector4<T> XZWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XZWW" /> ("xzww").
    /// </summary>
    public readonly TVector4<T> XZWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, Z, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWXX" /> ("xwxx").
    /// </summary>
    public readonly TVector4<T> XWXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWXY" /> ("xwxy").
    /// </summary>
    public readonly TVector4<T> XWXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWXZ" /> ("xwxz").
    /// </summary>
    public readonly TVector4<T> XWXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWXW" /> ("xwxw").
    /// </summary>
    public readonly TVector4<T> XWXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWYX" /> ("xwyx").
    /// </summary>
    public readonly TVector4<T> XWYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWYY" /> ("xwyy").
    /// </summary>
    public readonly TVector4<T> XWYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWYZ" /> ("xwyz").
    /// </summary>
    public TVector4<T> XWYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, W, Y, Z );
        // XWYZ = (5, 6, 7, 8) gives (5, 7, 8, 6).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; W = value.Y; Y = value.Z; Z = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWYW" /> ("xwyw").
    /// </summary>
    public readonly TVector4<T> XWYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWZX" /> ("xwzx").
    /// </summary>
    public readonly TVector4<T> XWZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWZY" /> ("xwzy").
    /// </summary>
    public TVector4<T> XWZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( X, W, Z, Y );
        // XWZY = (5, 6, 7, 8) gives (5, 8, 7, 6).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { X = value.X; W = value.Y; Z = value.Z; Y = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWZZ" /> ("xwzz").
    /// </summary>
    public readonly TVector4<T> XWZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWZW" /> ("xwzw").
    /// </summary>
    public readonly TVector4<T> XWZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWWX" /> ("xwwx").
    /// </summary>
    public readonly TVector4<T> XWWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWWY" /> ("xwwy").
    /// </summary>
    public readonly TVector4<T> XWWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWWZ" /> ("xwwz").
    /// </summary>
    public readonly TVector4<T> XWWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="XWWW" /> ("xwww").
    /// </summary>
    public readonly TVector4<T> XWWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( X, W, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXXX" /> ("yxxx").
    /// </summary>
    public readonly TVector4<T> YXXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXXY" /> ("yxxy").
    /// </summary>
    public readonly TVector4<T> YXXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXXZ" /> ("yxxz").
    /// </summary>
    public readonly TVector4<T> YXXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXXW" /> ("yxxw").
    /// </summary>
    public readonly TVector4<T> YXXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXYX" /> ("yxyx").
    /// </summary>
    public readonly TVector4<T> YXYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXYY" /> ("yxyy").
    /// </summary>
    public readonly TVector4<T> YXYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXYZ" /> ("yxyz").
    /// </summary>
    public readonly TVector4<T> YXYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXYW" /> ("yxyw").
    /// </summary>
    public readonly TVector4<T> YXYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXZX" /> ("yxzx").
    /// </summary>
    public readonly TVector4<T> YXZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXZY" /> ("yxzy").
    /// </summary>
    public readonly TVector4<T> YXZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXZZ" /> ("yxzz").
    /// </summary>
    public readonly TVector4<T> YXZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXZW" /> ("yxzw").
    /// </summary>
    public TVector4<T> YXZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, X, Z, W );
        // YXZW = (5, 6, 7, 8) gives (6, 5, 7, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; X = value.Y; Z = value.Z; W = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXWX" /> ("yxwx").
    /// </summary>
    public readonly TVector4<T> YXWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXWY" /> ("yxwy").
    /// </summary>
    public readonly TVector4<T> YXWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXWZ" /> ("yxwz").
    /// </summary>
    public TVector4<T> YXWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, X, W, Z );
        // YXWZ = (5, 6, 7, 8) gives (6, 5, 8, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; X = value.Y; W = value.Z; Z = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YXWW" /> ("yxww").
    /// </summary>
    public readonly TVector4<T> YXWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, X, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYXX" /> ("yyxx").
    /// </summary>
    public readonly TVector4<T> YYXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYXY" /> ("yyxy").
    /// </summary>
    public readonly TVector4<T> YYXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYXZ" /> ("yyxz").
    /// </summary>
    public readonly TVector4<T> YYXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYXW" /> ("yyxw").
    /// </summary>
    public readonly TVector4<T> YYXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYYX" /> ("yyyx").
    /// </summary>
    public readonly TVector4<T> YYYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYYY" /> ("yyyy").
    /// </summary>
    public readonly TVector4<T> YYYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYYZ" /> ("yyyz").
    /// </summary>
    public readonly TVector4<T> YYYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYYW" /> ("yyyw").
    /// </summary>
    public readonly TVector4<T> YYYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYZX" /> ("yyzx").
    /// </summary>
    public readonly TVector4<T> YYZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYZY" /> ("yyzy").
    /// </summary>
    public readonly TVector4<T> YYZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYZZ" /> ("yyzz").
    /// </summary>
    public readonly TVector4<T> YYZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYZW" /> ("yyzw").
    /// </summary>
    public readonly TVector4<T> YYZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYWX" /> ("yywx").
    /// </summary>
    public readonly TVector4<T> YYWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYWY" /> ("yywy").
    /// </summary>
    public readonly TVector4<T> YYWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYWZ" /> ("yywz").
    /// </summary>
    public readonly TVector4<T> YYWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YYWW" /> ("yyww").
    /// </summary>
    public readonly TVector4<T> YYWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Y, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZXX" /> ("yzxx").
    /// </summary>
    public readonly TVector4<T> YZXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZXY" /> ("yzxy").
    /// </summary>
    public readonly TVector4<T> YZXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZXZ" /> ("yzxz").
    /// </summary>
    public readonly TVector4<T> YZXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZXW" /> ("yzxw").
    /// </summary>
    public TVector4<T> YZXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, Z, X, W );
        // YZXW = (5, 6, 7, 8) gives (7, 5, 6, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; Z = value.Y; X = value.Z; W = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZYX" /> ("yzyx").
    /// </summary>
    public readonly TVector4<T> YZYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZYY" /> ("yzyy").
    /// </summary>
    public readonly TVector4<T> YZYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZYZ" /> ("yzyz").
    /// </summary>
    public readonly TVector4<T> YZYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZYW" /> ("yzyw").
    /// </summary>
    public readonly TVector4<T> YZYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZZX" /> ("yzzx").
    /// </summary>
    public readonly TVector4<T> YZZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZZY" /> ("yzzy").
    /// </summary>
    public readonly TVector4<T> YZZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZZZ" /> ("yzzz").
    /// </summary>
    public readonly TVector4<T> YZZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZZW" /> ("yzzw").
    /// </summary>
    public readonly TVector4<T> YZZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZWX" /> ("yzwx").
    /// </summary>
    public TVector4<T> YZWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, Z, W, X );
        // YZWX = (5, 6, 7, 8) gives (8, 5, 6, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; Z = value.Y; W = value.Z; X = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZWY" /> ("yzwy").
    /// </summary>
    public readonly TVector4<T> YZWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZWZ" /> ("yzwz").
    /// </summary>
    public readonly TVector4<T> YZWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YZWW" /> ("yzww").
    /// </summary>
    public readonly TVector4<T> YZWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, Z, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWXX" /> ("ywxx").
    /// </summary>
    public readonly TVector4<T> YWXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWXY" /> ("ywxy").
    /// </summary>
    public readonly TVector4<T> YWXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWXZ" /> ("ywxz").
    /// </summary>
    public TVector4<T> YWXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, W, X, Z );
        // YWXZ = (5, 6, 7, 8) gives (7, 5, 8, 6).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; W = value.Y; X = value.Z; Z = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWXW" /> ("ywxw").
    /// </summary>
    public readonly TVector4<T> YWXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWYX" /> ("ywyx").
    /// </summary>
    public readonly TVector4<T> YWYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWYY" /> ("ywyy").
    /// </summary>
    public readonly TVector4<T> YWYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWYZ" /> ("ywyz").
    /// </summary>
    public readonly TVector4<T> YWYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWYW" /> ("ywyw").
    /// </summary>
    public readonly TVector4<T> YWYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWZX" /> ("ywzx").
    /// </summary>
    public TVector4<T> YWZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Y, W, Z, X );
        // YWZX = (5, 6, 7, 8) gives (8, 5, 7, 6).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Y = value.X; W = value.Y; Z = value.Z; X = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWZY" /> ("ywzy").
    /// </summary>
    public readonly TVector4<T> YWZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWZZ" /> ("ywzz").
    /// </summary>
    public readonly TVector4<T> YWZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWZW" /> ("ywzw").
    /// </summary>
    public readonly TVector4<T> YWZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWWX" /> ("ywwx").
    /// </summary>
    public readonly TVector4<T> YWWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWWY" /> ("ywwy").
    /// </summary>
    public readonly TVector4<T> YWWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWWZ" /> ("ywwz").
    /// </summary>
    public readonly TVector4<T> YWWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="YWWW" /> ("ywww").
    /// </summary>
    public readonly TVector4<T> YWWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Y, W, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXXX" /> ("zxxx").
    /// </summary>
    public readonly TVector4<T> ZXXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXXY" /> ("zxxy").
    /// </summary>
    public readonly TVector4<T> ZXXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXXZ" /> ("zxxz").
    /// </summary>
    public readonly TVector4<T> ZXXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXXW" /> ("zxxw").
    /// </summary>
    public readonly TVector4<T> ZXXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXYX" /> ("zxyx").
    /// </summary>
    public readonly TVector4<T> ZXYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXYY" /> ("zxyy").
    /// </summary>
    public readonly TVector4<T> ZXYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXYZ" /> ("zxyz").
    /// </summary>
    public readonly TVector4<T> ZXYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXYW" /> ("zxyw").
    /// </summary>
    public TVector4<T> ZXYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, X, Y, W );
        // ZXYW = (5, 6, 7, 8) gives (6, 7, 5, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; X = value.Y; Y = value.Z; W = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXZX" /> ("zxzx").
    /// </summary>
    public readonly TVector4<T> ZXZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXZY" /> ("zxzy").
    /// </summary>
    public readonly TVector4<T> ZXZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXZZ" /> ("zxzz").
    /// </summary>
    public readonly TVector4<T> ZXZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXZW" /> ("zxzw").
    /// </summary>
    public readonly TVector4<T> ZXZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXWX" /> ("zxwx").
    /// </summary>
    public readonly TVector4<T> ZXWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXWY" /> ("zxwy").
    /// </summary>
    public TVector4<T> ZXWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, X, W, Y );
        // ZXWY = (5, 6, 7, 8) gives (6, 8, 5, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; X = value.Y; W = value.Z; Y = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXWZ" /> ("zxwz").
    /// </summary>
    public readonly TVector4<T> ZXWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZXWW" /> ("zxww").
    /// </summary>
    public readonly TVector4<T> ZXWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, X, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYXX" /> ("zyxx").
    /// </summary>
    public readonly TVector4<T> ZYXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYXY" /> ("zyxy").
    /// </summary>
    public readonly TVector4<T> ZYXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYXZ" /> ("zyxz").
    /// </summary>
    public readonly TVector4<T> ZYXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYXW" /> ("zyxw").
    /// </summary>
    public TVector4<T> ZYXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, Y, X, W );
        // ZYXW = (5, 6, 7, 8) gives (7, 6, 5, 8).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; Y = value.Y; X = value.Z; W = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYYX" /> ("zyyx").
    /// </summary>
    public readonly TVector4<T> ZYYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYYY" /> ("zyyy").
    /// </summary>
    public readonly TVector4<T> ZYYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYYZ" /> ("zyyz").
    /// </summary>
    public readonly TVector4<T> ZYYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYYW" /> ("zyyw").
    /// </summary>
    public readonly TVector4<T> ZYYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYZX" /> ("zyzx").
    /// </summary>
    public readonly TVector4<T> ZYZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYZY" /> ("zyzy").
    /// </summary>
    public readonly TVector4<T> ZYZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYZZ" /> ("zyzz").
    /// </summary>
    public readonly TVector4<T> ZYZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYZW" /> ("zyzw").
    /// </summary>
    public readonly TVector4<T> ZYZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYWX" /> ("zywx").
    /// </summary>
    public TVector4<T> ZYWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, Y, W, X );
        // ZYWX = (5, 6, 7, 8) gives (8, 6, 5, 7).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; Y = value.Y; W = value.Z; X = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYWY" /> ("zywy").
    /// </summary>
    public readonly TVector4<T> ZYWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYWZ" /> ("zywz").
    /// </summary>
    public readonly TVector4<T> ZYWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZYWW" /> ("zyww").
    /// </summary>
    public readonly TVector4<T> ZYWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Y, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZXX" /> ("zzxx").
    /// </summary>
    public readonly TVector4<T> ZZXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZXY" /> ("zzxy").
    /// </summary>
    public readonly TVector4<T> ZZXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZXZ" /> ("zzxz").
    /// </summary>
    public readonly TVector4<T> ZZXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZXW" /> ("zzxw").
    /// </summary>
    public readonly TVector4<T> ZZXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZYX" /> ("zzyx").
    /// </summary>
    public readonly TVector4<T> ZZYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZYY" /> ("zzyy").
    /// </summary>
    public readonly TVector4<T> ZZYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZYZ" /> ("zzyz").
    /// </summary>
    public readonly TVector4<T> ZZYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZYW" /> ("zzyw").
    /// </summary>
    public readonly TVector4<T> ZZYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZZX" /> ("zzzx").
    /// </summary>
    public readonly TVector4<T> ZZZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZZY" /> ("zzzy").
    /// </summary>
    public readonly TVector4<T> ZZZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZZZ" /> ("zzzz").
    /// </summary>
    public readonly TVector4<T> ZZZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZZW" /> ("zzzw").
    /// </summary>
    public readonly TVector4<T> ZZZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZWX" /> ("zzwx").
    /// </summary>
    public readonly TVector4<T> ZZWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZWY" /> ("zzwy").
    /// </summary>
    public readonly TVector4<T> ZZWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZWZ" /> ("zzwz").
    /// </summary>
    public readonly TVector4<T> ZZWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZZWW" /> ("zzww").
    /// </summary>
    public readonly TVector4<T> ZZWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, Z, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWXX" /> ("zwxx").
    /// </summary>
    public readonly TVector4<T> ZWXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWXY" /> ("zwxy").
    /// </summary>
    public TVector4<T> ZWXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, W, X, Y );
        // Swaps the two halves. ZWXY = (5, 6, 7, 8) gives (7, 8, 5, 6).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; W = value.Y; X = value.Z; Y = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWXZ" /> ("zwxz").
    /// </summary>
    public readonly TVector4<T> ZWXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWXW" /> ("zwxw").
    /// </summary>
    public readonly TVector4<T> ZWXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWYX" /> ("zwyx").
    /// </summary>
    public TVector4<T> ZWYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( Z, W, Y, X );
        // ZWYX = (5, 6, 7, 8) gives (8, 7, 5, 6).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { Z = value.X; W = value.Y; Y = value.Z; X = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWYY" /> ("zwyy").
    /// </summary>
    public readonly TVector4<T> ZWYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWYZ" /> ("zwyz").
    /// </summary>
    public readonly TVector4<T> ZWYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWYW" /> ("zwyw").
    /// </summary>
    public readonly TVector4<T> ZWYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWZX" /> ("zwzx").
    /// </summary>
    public readonly TVector4<T> ZWZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWZY" /> ("zwzy").
    /// </summary>
    public readonly TVector4<T> ZWZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWZZ" /> ("zwzz").
    /// </summary>
    public readonly TVector4<T> ZWZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWZW" /> ("zwzw").
    /// </summary>
    public readonly TVector4<T> ZWZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWWX" /> ("zwwx").
    /// </summary>
    public readonly TVector4<T> ZWWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWWY" /> ("zwwy").
    /// </summary>
    public readonly TVector4<T> ZWWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWWZ" /> ("zwwz").
    /// </summary>
    public readonly TVector4<T> ZWWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="ZWWW" /> ("zwww").
    /// </summary>
    public readonly TVector4<T> ZWWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( Z, W, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXXX" /> ("wxxx").
    /// </summary>
    public readonly TVector4<T> WXXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXXY" /> ("wxxy").
    /// </summary>
    public readonly TVector4<T> WXXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXXZ" /> ("wxxz").
    /// </summary>
    public readonly TVector4<T> WXXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXXW" /> ("wxxw").
    /// </summary>
    public readonly TVector4<T> WXXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXYX" /> ("wxyx").
    /// </summary>
    public readonly TVector4<T> WXYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXYY" /> ("wxyy").
    /// </summary>
    public readonly TVector4<T> WXYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXYZ" /> ("wxyz").
    /// </summary>
    public TVector4<T> WXYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, X, Y, Z );
        // WXYZ = (5, 6, 7, 8) gives (6, 7, 8, 5). Value's first component ends up in W.
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; X = value.Y; Y = value.Z; Z = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXYW" /> ("wxyw").
    /// </summary>
    public readonly TVector4<T> WXYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXZX" /> ("wxzx").
    /// </summary>
    public readonly TVector4<T> WXZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXZY" /> ("wxzy").
    /// </summary>
    public TVector4<T> WXZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, X, Z, Y );
        // WXZY = (5, 6, 7, 8) gives (6, 8, 7, 5).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; X = value.Y; Z = value.Z; Y = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXZZ" /> ("wxzz").
    /// </summary>
    public readonly TVector4<T> WXZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXZW" /> ("wxzw").
    /// </summary>
    public readonly TVector4<T> WXZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXWX" /> ("wxwx").
    /// </summary>
    public readonly TVector4<T> WXWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXWY" /> ("wxwy").
    /// </summary>
    public readonly TVector4<T> WXWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXWZ" /> ("wxwz").
    /// </summary>
    public readonly TVector4<T> WXWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WXWW" /> ("wxww").
    /// </summary>
    public readonly TVector4<T> WXWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, X, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYXX" /> ("wyxx").
    /// </summary>
    public readonly TVector4<T> WYXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYXY" /> ("wyxy").
    /// </summary>
    public readonly TVector4<T> WYXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYXZ" /> ("wyxz").
    /// </summary>
    public TVector4<T> WYXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Y, X, Z );
        // WYXZ = (5, 6, 7, 8) gives (7, 6, 8, 5).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Y = value.Y; X = value.Z; Z = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYXW" /> ("wyxw").
    /// </summary>
    public readonly TVector4<T> WYXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYYX" /> ("wyyx").
    /// </summary>
    public readonly TVector4<T> WYYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYYY" /> ("wyyy").
    /// </summary>
    public readonly TVector4<T> WYYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYYZ" /> ("wyyz").
    /// </summary>
    public readonly TVector4<T> WYYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYYW" /> ("wyyw").
    /// </summary>
    public readonly TVector4<T> WYYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYZX" /> ("wyzx").
    /// </summary>
    public TVector4<T> WYZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Y, Z, X );
        // WYZX = (5, 6, 7, 8) gives (8, 6, 7, 5).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Y = value.Y; Z = value.Z; X = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYZY" /> ("wyzy").
    /// </summary>
    public readonly TVector4<T> WYZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYZZ" /> ("wyzz").
    /// </summary>
    public readonly TVector4<T> WYZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYZW" /> ("wyzw").
    /// </summary>
    public readonly TVector4<T> WYZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYWX" /> ("wywx").
    /// </summary>
    public readonly TVector4<T> WYWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYWY" /> ("wywy").
    /// </summary>
    public readonly TVector4<T> WYWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYWZ" /> ("wywz").
    /// </summary>
    public readonly TVector4<T> WYWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WYWW" /> ("wyww").
    /// </summary>
    public readonly TVector4<T> WYWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Y, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZXX" /> ("wzxx").
    /// </summary>
    public readonly TVector4<T> WZXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZXY" /> ("wzxy").
    /// </summary>
    public TVector4<T> WZXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Z, X, Y );
        // WZXY = (5, 6, 7, 8) gives (7, 8, 6, 5).
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Z = value.Y; X = value.Z; Y = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZXZ" /> ("wzxz").
    /// </summary>
    public readonly TVector4<T> WZXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZXW" /> ("wzxw").
    /// </summary>
    public readonly TVector4<T> WZXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZYX" /> ("wzyx").
    /// </summary>
    public TVector4<T> WZYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        readonly get => new( W, Z, Y, X );
        // WZYX = (5, 6, 7, 8) gives (8, 7, 6, 5). Writing v.WZYX = v reverses v in place, because
        // v is copied into value before W is overwritten.
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        set { W = value.X; Z = value.Y; Y = value.Z; X = value.W; }
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZYY" /> ("wzyy").
    /// </summary>
    public readonly TVector4<T> WZYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZYZ" /> ("wzyz").
    /// </summary>
    public readonly TVector4<T> WZYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZYW" /> ("wzyw").
    /// </summary>
    public readonly TVector4<T> WZYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZZX" /> ("wzzx").
    /// </summary>
    public readonly TVector4<T> WZZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZZY" /> ("wzzy").
    /// </summary>
    public readonly TVector4<T> WZZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZZZ" /> ("wzzz").
    /// </summary>
    public readonly TVector4<T> WZZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZZW" /> ("wzzw").
    /// </summary>
    public readonly TVector4<T> WZZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZWX" /> ("wzwx").
    /// </summary>
    public readonly TVector4<T> WZWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZWY" /> ("wzwy").
    /// </summary>
    public readonly TVector4<T> WZWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZWZ" /> ("wzwz").
    /// </summary>
    public readonly TVector4<T> WZWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WZWW" /> ("wzww").
    /// </summary>
    public readonly TVector4<T> WZWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, Z, W, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWXX" /> ("wwxx").
    /// </summary>
    public readonly TVector4<T> WWXX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, X, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWXY" /> ("wwxy").
    /// </summary>
    public readonly TVector4<T> WWXY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, X, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWXZ" /> ("wwxz").
    /// </summary>
    public readonly TVector4<T> WWXZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, X, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWXW" /> ("wwxw").
    /// </summary>
    public readonly TVector4<T> WWXW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, X, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWYX" /> ("wwyx").
    /// </summary>
    public readonly TVector4<T> WWYX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Y, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWYY" /> ("wwyy").
    /// </summary>
    public readonly TVector4<T> WWYY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Y, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWYZ" /> ("wwyz").
    /// </summary>
    public readonly TVector4<T> WWYZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Y, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWYW" /> ("wwyw").
    /// </summary>
    public readonly TVector4<T> WWYW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Y, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWZX" /> ("wwzx").
    /// </summary>
    public readonly TVector4<T> WWZX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Z, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWZY" /> ("wwzy").
    /// </summary>
    public readonly TVector4<T> WWZY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Z, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWZZ" /> ("wwzz").
    /// </summary>
    public readonly TVector4<T> WWZZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Z, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWZW" /> ("wwzw").
    /// </summary>
    public readonly TVector4<T> WWZW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, Z, W );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWWX" /> ("wwwx").
    /// </summary>
    public readonly TVector4<T> WWWX
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, W, X );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWWY" /> ("wwwy").
    /// </summary>
    public readonly TVector4<T> WWWY
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, W, Y );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWWZ" /> ("wwwz").
    /// </summary>
    public readonly TVector4<T> WWWZ
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, W, Z );
    }

    /// <summary>
    /// An accessor to the swizzled vector <see cref="WWWW" /> ("wwww").
    /// </summary>
    public readonly TVector4<T> WWWW
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        get => new( W, W, W, W );
    }

    #endregion Swizzles
    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public readonly override string ToString()
    {
        // Everything goes into one StringBuilder, and the string is produced once at the end.
        var builder = new StringBuilder();
        builder.Append( "TVector4" );
        builder.Append( " { " );
        // PrintMembers has a single return path that yields true, so the space before the closing
        // brace is always written.
        if ( PrintMembers( builder ) )
        {
            builder.Append( ' ' );
        }
        builder.Append( '}' );
        return builder.ToString();
    }

    // Appends each entry as "Name = value", with ", " before every entry but the first. It returns
    // whether anything was written, which ToString uses to decide on the trailing space.
    private readonly bool PrintMembers( StringBuilder builder )
    {
        builder.Append( "X = " );
        // T is unconstrained, so this resolves to StringBuilder.Append(object). A null component
        // appends nothing, leaving "X = " followed directly by the next separator.
        builder.Append( this.X );
        builder.Append( ", Y = " );
        builder.Append( this.Y );
        builder.Append( ", Z = " );
        builder.Append( this.Z );
        builder.Append( ", W = " );
        builder.Append( this.W );
        builder.Append( ", XX = " );
        // Two-component entries print through TVector2's own ToString, so their text follows that
        // type's format.
        builder.Append( this.XX.ToString() );
        builder.Append( ", XY = " );
        builder.Append( this.XY.ToString() );
        builder.Append( ", XZ = " );
        builder.Append( this.XZ.ToString() );
        builder.Append( ", XW = " );
        builder.Append( this.XW.ToString() );
        builder.Append( ", YX = " );
        builder.Append( this.YX.ToString() );
        builder.Append( ", YY = " );
        builder.Append( this.YY.ToString() );
        builder.Append( ", YZ = " );
        builder.Append( this.YZ.ToString() );
        builder.Append( ", YW = " );
        builder.Append( this.YW.ToString() );
        builder.Append( ", ZX = " );
        builder.Append( this.ZX.ToString() );
        builder.Append( ", ZY = " );
        builder.Append( this.ZY.ToString() );
        builder.Append( ", ZZ = " );
        builder.Append( this.ZZ.ToString() );
        builder.Append( ", ZW = " );
        builder.Append( this.ZW.ToString() );
        builder.Append( ", WX = " );
        builder.Append( this.WX.ToString() );
        builder.Append( ", WY = " );
        builder.Append( this.WY.ToString() );
        builder.Append( ", WZ = " );
        builder.Append( this.WZ.ToString() );
        builder.Append( ", WW = " );
        builder.Append( this.WW.ToString() );
        builder.Append( ", XXX = " );
        // Three-component entries print through TVector3's own ToString.
        builder.Append( this.XXX.ToString() );
        builder.Append( ", XXY = " );
        builder.Append( this.XXY.ToString() );
        builder.Append( ", XXZ = " );
        builder.Append( this.XXZ.ToString() );
        builder.Append( ", XXW = " );
        builder.Append( this.XXW.ToString() );
        builder.Append( ", XYX = " );
        builder.Append( this.XYX.ToString() );
        builder.Append( ", XYY = " );
        builder.Append( this.XYY.ToString() );
        builder.Append( ", XYZ = " );
        builder.Append( this.XYZ.ToString() );
        builder.Append( ", XYW = " );
        builder.Append( this.XYW.ToString() );
        builder.Append( ", XZX = " );
        builder.Append( this.XZX.ToString() );
        builder.Append( ", XZY = " );
        builder.Append( this.XZY.ToString() );
        builder.Append( ", XZZ = " );
        builder.Append( this.XZZ.ToString() );
        builder.Append( ", XZW = " );
        builder.Append( this.XZW.ToString() );
        builder.Append( ", XWX = " );
        builder.Append( this.XWX.ToString() );
        builder.Append( ", XWY = " );
        builder.Append( this.XWY.ToString() );
        builder.Append( ", XWZ = " );
        builder.Append( this.XWZ.ToString() );
        builder.Append( ", XWW = " );
        builder.Append( this.XWW.ToString() );
        builder.Append( ", YXX = " );
        builder.Append( this.YXX.ToString() );
        builder.Append( ", YXY = " );
        builder.Append( this.YXY.ToString() );
        builder.Append( ", YXZ = " );
        builder.Append( this.YXZ.ToString() );
        builder.Append( ", YXW = " );
        builder.Append( this.YXW.ToString() );
        builder.Append( ", YYX = " );
        builder.Append( this.YYX.ToString() );
        builder.Append( ", YYY = " );
        builder.Append( this.YYY.ToString() );
        builder.Append( ", YYZ = " );
        builder.Append( this.YYZ.ToString() );
        builder.Append( ", YYW = " );
        builder.Append( this.YYW.ToString() );
        builder.Append( ", YZX = " );
        builder.Append( this.YZX.ToString() );
        builder.Append( ", YZY = " );
        builder.Append( this.YZY.ToString() );
        builder.Append( ", YZZ = " );
        builder.Append( this.YZZ.ToString() );
        builder.Append( ", YZW = " );
        builder.Append( this.YZW.ToString() );
        builder.Append( ", YWX = " );
        builder.Append( this.YWX.ToString() );
        builder.Append( ", YWY = " );
        builder.Append( this.YWY.ToString() );
        builder.Append( ", YWZ = " );
        builder.Append( this.YWZ.ToString() );
        builder.Append( ", YWW = " );
        builder.Append( this.YWW.ToString() );
        builder.Append( ", ZXX = " );
        builder.Append( this.ZXX.ToString() );
        builder.Append( ", ZXY = " );
        builder.Append( this.ZXY.ToString() );
        builder.Append( ", ZXZ = " );
        builder.Append( this.ZXZ.ToString() );
        builder.Append( ", ZXW = " );
        builder.Append( this.ZXW.ToString() );
        builder.Append( ", ZYX = " );
        builder.Append( this.ZYX.ToString() );
        builder.Append( ", ZYY = " );
        builder.Append( this.ZYY.ToString() );
        builder.Append( ", ZYZ = " );
        builder.Append( this.ZYZ.ToString() );
        builder.Append( ", ZYW = " );
        builder.Append( this.ZYW.ToString() );
        builder.Append( ", ZZX = " );
        builder.Append( this.ZZX.ToString() );
        builder.Append( ", ZZY = " );
        builder.Append( this.ZZY.ToString() );
        builder.Append( ", ZZZ = " );
        builder.Append( this.ZZZ.ToString() );
        builder.Append( ", ZZW = " );
        builder.Append( this.ZZW.ToString() );
        builder.Append( ", ZWX = " );
        builder.Append( this.ZWX.ToString() );
        builder.Append( ", ZWY = " );
        builder.Append( this.ZWY.ToString() );
        builder.Append( ", ZWZ = " );
        builder.Append( this.ZWZ.ToString() );
        builder.Append( ", ZWW = " );
        builder.Append( this.ZWW.ToString() );
        builder.Append( ", WXX = " );
        builder.Append( this.WXX.ToString() );
        builder.Append( ", WXY = " );
        builder.Append( this.WXY.ToString() );
        builder.Append( ", WXZ = " );
        builder.Append( this.WXZ.ToString() );
        builder.Append( ", WXW = " );
        builder.Append( this.WXW.ToString() );
        builder.Append( ", WYX = " );
        builder.Append( this.WYX.ToString() );
        builder.Append( ", WYY = " );
        builder.Append( this.WYY.ToString() );
        builder.Append( ", WYZ = " );
        builder.Append( this.WYZ.ToString() );
        builder.Append( ", WYW = " );
        builder.Append( this.WYW.ToString() );
        builder.Append( ", WZX = " );
        builder.Append( this.WZX.ToString() );
        builder.Append( ", WZY = " );
        builder.Append( this.WZY.ToString() );
        builder.Append( ", WZZ = " );
        builder.Append( this.WZZ.ToString() );
        builder.Append( ", WZW = " );
        builder.Append( this.WZW.ToString() );
        builder.Append( ", WWX = " );
        builder.Append( this.WWX.ToString() );
        builder.Append( ", WWY = " );
        builder.Append( this.WWY.ToString() );
        builder.Append( ", WWZ = " );
        builder.Append( this.WWZ.ToString() );
        builder.Append( ", WWW = " );
        builder.Append( this.WWW.ToString() );
        builder.Append( ", XXXX = " );
        builder.Append( this.XXXX.ToString() );
        builder.Append( ", XXXY = " );
        builder.Append( this.XXXY.ToString() );
        builder.Append( ", XXXZ = " );
        builder.Append( this.XXXZ.ToString() );
        builder.Append( ", XXXW = " );
        builder.Append( this.XXXW.ToString() );
        builder.Append( ", XXYX = " );
        builder.Append( this.XXYX.ToString() );
        builder.Append( ", XXYY = " );
        builder.Append( this.XXYY.ToString() );
        builder.Append( ", XXYZ = " );
        builder.Append( this.XXYZ.ToString() );
        builder.Append( ", XXYW = " );
        builder.Append( this.XXYW.ToString() );
        builder.Append( ", XXZX = " );
        builder.Append( this.XXZX.ToString() );
        builder.Append( ", XXZY = " );
        builder.Append( this.XXZY.ToString() );
        builder.Append( ", XXZZ = " );
        builder.Append( this.XXZZ.ToString() );
        builder.Append( ", XXZW = " );
        builder.Append( this.XXZW.ToString() );
        builder.Append( ", XXWX = " );
        builder.Append( this.XXWX.ToString() );
        builder.Append( ", XXWY = " );
        builder.Append( this.XXWY.ToString() );
        builder.Append( ", XXWZ = " );
        builder.Append( this.XXWZ.ToString() );
        builder.Append( ", XXWW = " );
        builder.Append( this.XXWW.ToString() );
        builder.Append( ", XYXX = " );
        builder.Append( this.XYXX.ToString() );
        builder.Append( ", XYXY = " );
        builder.Append( this.XYXY.ToString() );
        builder.Append( ", XYXZ = " );
        builder.Append( this.XYXZ.ToString() );
        builder.Append( ", XYXW = " );
        builder.Append( this.XYXW.ToString() );
        builder.Append( ", XYYX = " );
        builder.Append( this.XYYX.ToString() );
        builder.Append( ", XYYY = " );
        builder.Append( this.XYYY.ToString() );
        builder.Append( ", XYYZ = " );
        builder.Append( this.XYYZ.ToString() );
        builder.Append( ", XYYW = " );
        builder.Append( this.XYYW.ToString() );
        builder.Append( ", XYZX = " );
        builder.Append( this.XYZX.ToString() );
        builder.Append( ", XYZY = " );
        builder.Append( this.XYZY.ToString() );
        builder.Append( ", XYZZ = " );
        builder.Append( this.XYZZ.ToString() );
        builder.Append( ", XYZW = " );
        builder.Append( this.XYZW.ToString() );
        builder.Append( ", XYWX = " );
        builder.Append( this.XYWX.ToString() );
        builder.Append( ", XYWY = " );
        builder.Append( this.XYWY.ToString() );
        builder.Append( ", XYWZ = " );
        builder.Append( this.XYWZ.ToString() );
        builder.Append( ", XYWW = " );
        builder.Append( this.XYWW.ToString() );
        builder.Append( ", XZXX = " );
        builder.Append( this.XZXX.ToString() );
        builder.Append( ", XZXY = " );
        builder.Append( this.XZXY.ToString() );
        builder.Append( ", XZXZ = " );
        builder.Append( this.XZXZ.ToString() );
        builder.Append( ", XZXW = " );
        builder.Append( this.XZXW.ToString() );
        builder.Append( ", XZYX = " );
        builder.Append( this.XZYX.ToString() );
        builder.Append( ", XZYY = " );
        builder.Append( this.XZYY.ToString() );
        builder.Append( ", XZYZ = " );
        builder.Append( this.XZYZ.ToString() );
        builder.Append( ", XZYW = " );
        builder.Append( this.XZYW.ToString() );
        builder.Append( ", XZZX = " );
        builder.Append( this.XZZX.ToString() );
        builder.Append( ", XZZY = " );
        builder.Append( this.XZZY.ToString() );
        builder.Append( ", XZZZ = " );
        builder.Append( this.XZZZ.ToString() );
        builder.Append( ", XZZW = " );
        builder.Append( this.XZZW.ToString() );
        builder.Append( ", XZWX = " );
        builder.Append( this.XZWX.ToString() );
        builder.Append( ", XZWY = " );
        builder.Append( this.XZWY.ToString() );
        builder.Append( ", XZWZ = " );
        builder.Append( this.XZWZ.ToString() );
        builder.Append( ", XZWW = " );
        builder.Append( this.XZWW.ToString() );
        builder.Append( ", XWXX = " );
        builder.Append( this.XWXX.ToString() );
        builder.Append( ", XWXY = " );
        builder.Append( this.XWXY.ToString() );
        builder.Append( ", XWXZ = " );
        builder.Append( this.XWXZ.ToString() );
        builder.Append( ", XWXW = " );
        builder.Append( this.XWXW.ToString() );
        builder.Append( ", XWYX = " );
        builder.Append( this.XWYX.ToString() );
        builder.Append( ", XWYY = " );
        builder.Append( this.XWYY.ToString() );
        builder.Append( ", XWYZ = " );
        builder.Append( this.XWYZ.ToString() );
        builder.Append( ", XWYW = " );
        builder.Append( this.XWYW.ToString() );
        builder.Append( ", XWZX = " );
        builder.Append( this.XWZX.ToString() );
        builder.Append( ", XWZY = " );
        builder.Append( this.XWZY.ToString() );
        builder.Append( ", XWZZ = " );
        builder.Append( this.XWZZ.ToString() );
        builder.Append( ", XWZW = " );
        builder.Append( this.XWZW.ToString() );
        builder.Append( ", XWWX = " );
        builder.Append( this.XWWX.ToString() );
        builder.Append( ", XWWY = " );
        builder.Append( this.XWWY.ToString() );
        builder.Append( ", XWWZ = " );
        builder.Append( this.XWWZ.ToString() );
        builder.Append( ", XWWW = " );
        builder.Append( this.XWWW.ToString() );
        builder.Append( ", YXXX = " );
        builder.Append( this.YXXX.ToString() );
        builder.Append( ", YXXY = " );
        builder.Append( this.YXXY.ToString() );
        builder.Append( ", YXXZ = " );
        builder.Append( this.YXXZ.ToString() );
        builder.Append( ", YXXW = " );
        builder.Append( this.YXXW.ToString() );
        builder.Append( ", YXYX = " );
        builder.Append( this.YXYX.ToString() );
        builder.Append( ", YXYY = " );
        builder.Append( this.YXYY.ToString() );
        builder.Append( ", YXYZ = " );
        builder.Append( this.YXYZ.ToString() );
        builder.Append( ", YXYW = " );
        builder.Append( this.YXYW.ToString() );
        builder.Append( ", YXZX = " );
        builder.Append( this.YXZX.ToString() );
        builder.Append( ", YXZY = " );
        builder.Append( this.YXZY.ToString() );
        builder.Append( ", YXZZ = " );
        builder.Append( this.YXZZ.ToString() );
        builder.Append( ", YXZW = " );
        builder.Append( this.YXZW.ToString() );
        builder.Append( ", YXWX = " );
        builder.Append( this.YXWX.ToString() );
        builder.Append( ", YXWY = " );
        builder.Append( this.YXWY.ToString() );
        builder.Append( ", YXWZ = " );
        builder.Append( this.YXWZ.ToString() );
        builder.Append( ", YXWW = " );
        builder.Append( this.YXWW.ToString() );
        builder.Append( ", YYXX = " );
        builder.Append( this.YYXX.ToString() );
        builder.Append( ", YYXY = " );
        builder.Append( this.YYXY.ToString() );
        builder.Append( ", YYXZ = " );
        builder.Append( this.YYXZ.ToString() );
        builder.Append( ", YYXW = " );
        builder.Append( this.YYXW.ToString() );
        builder.Append( ", YYYX = " );
        builder.Append( this.YYYX.ToString() );
        builder.Append( ", YYYY = " );
        builder.Append( this.YYYY.ToString() );
        builder.Append( ", YYYZ = " );
        builder.Append( this.YYYZ.ToString() );
        builder.Append( ", YYYW = " );
        builder.Append( this.YYYW.ToString() );
        builder.Append( ", YYZX = " );
        builder.Append( this.YYZX.ToString() );
        builder.Append( ", YYZY = " );
        builder.Append( this.YYZY.ToString() );
        builder.Append( ", YYZZ = " );
        builder.Append( this.YYZZ.ToString() );
        builder.Append( ", YYZW = " );
        builder.Append( this.YYZW.ToString() );
        builder.Append( ", YYWX = " );
        builder.Append( this.YYWX.ToString() );
        builder.Append( ", YYWY = " );
        builder.Append( this.YYWY.ToString() );
        builder.Append( ", YYWZ = " );
        builder.Append( this.YYWZ.ToString() );
        builder.Append( ", YYWW = " );
        builder.Append( this.YYWW.ToString() );
        builder.Append( ", YZXX = " );
        builder.Append( this.YZXX.ToString() );
        builder.Append( ", YZXY = " );
        builder.Append( this.YZXY.ToString() );
        builder.Append( ", YZXZ = " );
        builder.Append( this.YZXZ.ToString() );
        builder.Append( ", YZXW = " );
        builder.Append( this.YZXW.ToString() );
        builder.Append( ", YZYX = " );
        builder.Append( this.YZYX.ToString() );
        builder.Append( ", YZYY = " );
        builder.Append( this.YZYY.ToString() );
        builder.Append( ", YZYZ = " );
        builder.Append( this.YZYZ.ToString() );
        builder.Append( ", YZYW = " );
        builder.Append( this.YZYW.ToString() );
        builder.Append( ", YZZX = " );
        builder.Append( this.YZZX.ToString() );
        builder.Append( ", YZZY = " );
        builder.Append( this.YZZY.ToString() );
        builder.Append( ", YZZZ = " );
        builder.Append( this.YZZZ.ToString() );
        builder.Append( ", YZZW = " );
        builder.Append( this.YZZW.ToString() );
        builder.Append( ", YZWX = " );
        builder.Append( this.YZWX.ToString() );
        builder.Append( ", YZWY = " );
        builder.Append( this.YZWY.ToString() );
        builder.Append( ", YZWZ = " );
        builder.Append( this.YZWZ.ToString() );
        builder.Append( ", YZWW = " );
        builder.Append( this.YZWW.ToString() );
        builder.Append( ", YWXX = " );
        builder.Append( this.YWXX.ToString() );
        builder.Append( ", YWXY = " );
        builder.Append( this.YWXY.ToString() );
        builder.Append( ", YWXZ = " );
        builder.Append( this.YWXZ.ToString() );
        builder.Append( ", YWXW = " );
        builder.Append( this.YWXW.ToString() );
        builder.Append( ", YWYX = " );
        builder.Append( this.YWYX.ToString() );
        builder.Append( ", YWYY = " );
        builder.Append( this.YWYY.ToString() );
        builder.Append( ", YWYZ = " );
        builder.Append( this.YWYZ.ToString() );
        builder.Append( ", YWYW = " );
        builder.Append( this.YWYW.ToString() );
        builder.Append( ", YWZX = " );
        builder.Append( this.YWZX.ToString() );
        builder.Append( ", YWZY = " );
        builder.Append( this.YWZY.ToString() );
        builder.Append( ", YWZZ = " );
        builder.Append( this.YWZZ.ToString() );
        builder.Append( ", YWZW = " );
        builder.Append( this.YWZW.ToString() );
        builder.Append( ", YWWX = " );
        builder.Append( this.YWWX.ToString() );
        builder.Append( ", YWWY = " );
        builder.Append( this.YWWY.ToString() );
        builder.Append( ", YWWZ = " );
        builder.Append( this.YWWZ.ToString() );
        builder.Append( ", YWWW = " );
        builder.Append( this.YWWW.ToString() );
        builder.Append( ", ZXXX = " );
        builder.Append( this.ZXXX.ToString() );
        builder.Append( ", ZXXY = " );
        builder.Append( this.ZXXY.ToString() );
        builder.Append( ", ZXXZ = " );
        builder.Append( this.ZXXZ.ToString() );
        builder.Append( ", ZXXW = " );
        builder.Append( this.ZXXW.ToString() );
        builder.Append( ", ZXYX = " );
        builder.Append( this.ZXYX.ToString() );
        builder.Append( ", ZXYY = " );
        builder.Append( this.ZXYY.ToString() );
        builder.Append( ", ZXYZ = " );
        builder.Append( this.ZXYZ.ToString() );
        builder.Append( ", ZXYW = " );
        builder.Append( this.ZXYW.ToString() );
        builder.Append( ", ZXZX = " );
        builder.Append( this.ZXZX.ToString() );
        builder.Append( ", ZXZY = " );
        builder.Append( this.ZXZY.ToString() );
        builder.Append( ", ZXZZ = " );
        builder.Append( this.ZXZZ.ToString() );
        builder.Append( ", ZXZW = " );
        builder.Append( this.ZXZW.ToString() );
        builder.Append( ", ZXWX = " );
        builder.Append( this.ZXWX.ToString() );
        builder.Append( ", ZXWY = " );
        builder.Append( this.ZXWY.ToString() );
        builder.Append( ", ZXWZ = " );
        builder.Append( this.ZXWZ.ToString() );
        builder.Append( ", ZXWW = " );
        builder.Append( this.ZXWW.ToString() );
        builder.Append( ", ZYXX = " );
        builder.Append( this.ZYXX.ToString() );
        builder.Append( ", ZYXY = " );
        builder.Append( this.ZYXY.ToString() );
        builder.Append( ", ZYXZ = " );
        builder.Append( this.ZYXZ.ToString() );
        builder.Append( ", ZYXW = " );
        builder.Append( this.ZYXW.ToString() );
        builder.Append( ", ZYYX = " );
        builder.Append( this.ZYYX.ToString() );
        builder.Append( ", ZYYY = " );
        builder.Append( this.ZYYY.ToString() );
        builder.Append( ", ZYYZ = " );
        builder.Append( this.ZYYZ.ToString() );
        builder.Append( ", ZYYW = " );
        builder.Append( this.ZYYW.ToString() );
        builder.Append( ", ZYZX = " );
        builder.Append( this.ZYZX.ToString() );
        builder.Append( ", ZYZY = " );
        builder.Append( this.ZYZY.ToString() );
        builder.Append( ", ZYZZ = " );
        builder.Append( this.ZYZZ.ToString() );
        builder.Append( ", ZYZW = " );
        builder.Append( this.ZYZW.ToString() );
        builder.Append( ", ZYWX = " );
        builder.Append( this.ZYWX.ToString() );
        builder.Append( ", ZYWY = " );
        builder.Append( this.ZYWY.ToString() );
        builder.Append( ", ZYWZ = " );
        builder.Append( this.ZYWZ.ToString() );
        builder.Append( ", ZYWW = " );
        builder.Append( this.ZYWW.ToString() );
        builder.Append( ", ZZXX = " );
        builder.Append( this.ZZXX.ToString() );
        builder.Append( ", ZZXY = " );
        builder.Append( this.ZZXY.ToString() );
        builder.Append( ", ZZXZ = " );
        builder.Append( this.ZZXZ.ToString() );
        builder.Append( ", ZZXW = " );
        builder.Append( this.ZZXW.ToString() );
        builder.Append( ", ZZYX = " );
        builder.Append( this.ZZYX.ToString() );
        builder.Append( ", ZZYY = " );
        builder.Append( this.ZZYY.ToString() );
        builder.Append( ", ZZYZ = " );
        builder.Append( this.ZZYZ.ToString() );
        builder.Append( ", ZZYW = " );
        builder.Append( this.ZZYW.ToString() );
        builder.Append( ", ZZZX = " );
        builder.Append( this.ZZZX.ToString() );
        builder.Append( ", ZZZY = " );
        builder.Append( this.ZZZY.ToString() );
        builder.Append( ", ZZZZ = " );
        builder.Append( this.ZZZZ.ToString() );
        builder.Append( ", ZZZW = " );
        builder.Append( this.ZZZW.ToString() );
        builder.Append( ", ZZWX = " );
        builder.Append( this.ZZWX.ToString() );
        builder.Append( ", ZZWY = " );
        builder.Append( this.ZZWY.ToString() );
        builder.Append( ", ZZWZ = " );
        builder.Append( this.ZZWZ.ToString() );
        builder.Append( ", ZZWW = " );
        builder.Append( this.ZZWW.ToString() );
        builder.Append( ", ZWXX = " );
        builder.Append( this.ZWXX.ToString() );
        builder.Append( ", ZWXY = " );
        builder.Append( this.ZWXY.ToString() );
        builder.Append( ", ZWXZ = " );
        builder.Append( this.ZWXZ.ToString() );
        builder.Append( ", ZWXW = " );
        builder.Append( this.ZWXW.ToString() );
        builder.Append( ", ZWYX = " );
        builder.Append( this.ZWYX.ToString() );
        builder.Append( ", ZWYY = " );
        builder.Append( this.ZWYY.ToString() );
        builder.Append( ", ZWYZ = " );
        builder.Append( this.ZWYZ.ToString() );
        builder.Append( ", ZWYW = " );
        builder.Append( this.ZWYW.ToString() );
        builder.Append( ", ZWZX = " );
        builder.Append( this.ZWZX.ToString() );
        builder.Append( ", ZWZY = " );
        builder.Append( this.ZWZY.ToString() );
        builder.Append( ", ZWZZ = " );
        builder.Append( this.ZWZZ.ToString() );
        builder.Append( ", ZWZW = " );
        builder.Append( this.ZWZW.ToString() );
        builder.Append( ", ZWWX = " );
        builder.Append( this.ZWWX.ToString() );
        builder.Append( ", ZWWY = " );
        builder.Append( this.ZWWY.ToString() );
        builder.Append( ", ZWWZ = " );
        builder.Append( this.ZWWZ.ToString() );
        builder.Append( ", ZWWW = " );
        builder.Append( this.ZWWW.ToString() );
        builder.Append( ", WXXX = " );
        builder.Append( this.WXXX.ToString() );
        builder.Append( ", WXXY = " );
        builder.Append( this.WXXY.ToString() );
        builder.Append( ", WXXZ = " );
        builder.Append( this.WXXZ.ToString() );
        builder.Append( ", WXXW = " );
        builder.Append( this.WXXW.ToString() );
        builder.Append( ", WXYX = " );
        builder.Append( this.WXYX.ToString() );
        builder.Append( ", WXYY = " );
        builder.Append( this.WXYY.ToString() );
        builder.Append( ", WXYZ = " );
        builder.Append( this.WXYZ.ToString() );
        builder.Append( ", WXYW = " );
        builder.Append( this.WXYW.ToString() );
        builder.Append( ", WXZX = " );
        builder.Append( this.WXZX.ToString() );
        builder.Append( ", WXZY = " );
        builder.Append( this.WXZY.ToString() );
        builder.Append( ", WXZZ = " );
        builder.Append( this.WXZZ.ToString() );
        builder.Append( ", WXZW = " );
        builder.Append( this.WXZW.ToString() );
        builder.Append( ", WXWX = " );
        builder.Append( this.WXWX.ToString() );
        builder.Append( ", WXWY = " );
        builder.Append( this.WXWY.ToString() );
        builder.Append( ", WXWZ = " );
        builder.Append( this.WXWZ.ToString() );
        builder.Append( ", WXWW = " );
        builder.Append( this.WXWW.ToString() );
        builder.Append( ", WYXX = " );
        builder.Append( this.WYXX.ToString() );
        builder.Append( ", WYXY = " );
        builder.Append( this.WYXY.ToString() );
        builder.Append( ", WYXZ = " );
        builder.Append( this.WYXZ.ToString() );
        builder.Append( ", WYXW = " );
        builder.Append( this.WYXW.ToString() );
        builder.Append( ", WYYX = " );
        builder.Append( this.WYYX.ToString() );
        builder.Append( ", WYYY = " );
        builder.Append( this.WYYY.ToString() );
        builder.Append( ", WYYZ = " );
        builder.Append( this.WYYZ.ToString() );
        builder.Append( ", WYYW = " );
        builder.Append( this.WYYW.ToString() );
        builder.Append( ", WYZX = " );
        builder.Append( this.WYZX.ToString() );
        builder.Append( ", WYZY = " );
        builder.Append( this.WYZY.ToString() );
        builder.Append( ", WYZZ = " );
        builder.Append( this.WYZZ.ToString() );
        builder.Append( ", WYZW = " );
        builder.Append( this.WYZW.ToString() );
        builder.Append( ", WYWX = " );
        builder.Append( this.WYWX.ToString() );
        builder.Append( ", WYWY = " );
        builder.Append( this.WYWY.ToString() );
        builder.Append( ", WYWZ = " );
        builder.Append( this.WYWZ.ToString() );
        builder.Append( ", WYWW = " );
        builder.Append( this.WYWW.ToString() );
        builder.Append( ", WZXX = " );
        builder.Append( this.WZXX.ToString() );
        builder.Append( ", WZXY = " );
        builder.Append( this.WZXY.ToString() );
        builder.Append( ", WZXZ = " );
        builder.Append( this.WZXZ.ToString() );
        builder.Append( ", WZXW = " );
        builder.Append( this.WZXW.ToString() );
        builder.Append( ", WZYX = " );
        builder.Append( this.WZYX.ToString() );
        builder.Append( ", WZYY = " );
        builder.Append( this.WZYY.ToString() );
        builder.Append( ", WZYZ = " );
        builder.Append( this.WZYZ.ToString() );
        builder.Append( ", WZYW = " );
        builder.Append( this.WZYW.ToString() );
        builder.Append( ", WZZX = " );
        builder.Append( this.WZZX.ToString() );
        builder.Append( ", WZZY = " );
        builder.Append( this.WZZY.ToString() );
        builder.Append( ", WZZZ = " );
        builder.Append( this.WZZZ.ToString() );
        builder.Append( ", WZZW = " );
        builder.Append( this.WZZW.ToString() );
        builder.Append( ", WZWX = " );
        builder.Append( this.WZWX.ToString() );
        builder.Append( ", WZWY = " );
        builder.Append( this.WZWY.ToString() );
        builder.Append( ", WZWZ = " );
        builder.Append( this.WZWZ.ToString() );
        builder.Append( ", WZWW = " );
        builder.Append( this.WZWW.ToString() );
        builder.Append( ", WWXX = " );
        builder.Append( this.WWXX.ToString() );
        builder.Append( ", WWXY = " );
        builder.Append( this.WWXY.ToString() );
        builder.Append( ", WWXZ = " );
        builder.Append( this.WWXZ.ToString() );
        builder.Append( ", WWXW = " );
        builder.Append( this.WWXW.ToString() );
        builder.Append( ", WWYX = " );
        builder.Append( this.WWYX.ToString() );
        builder.Append( ", WWYY = " );
        builder.Append( this.WWYY.ToString() );
        builder.Append( ", WWYZ = " );
        builder.Append( this.WWYZ.ToString() );
        builder.Append( ", WWYW = " );
        builder.Append( this.WWYW.ToString() );
        builder.Append( ", WWZX = " );
        builder.Append( this.WWZX.ToString() );
        builder.Append( ", WWZY = " );
        builder.Append( this.WWZY.ToString() );
        builder.Append( ", WWZZ = " );
        builder.Append( this.WWZZ.ToString() );
        builder.Append( ", WWZW = " );
        builder.Append( this.WWZW.ToString() );
        builder.Append( ", WWWX = " );
        builder.Append( this.WWWX.ToString() );
        builder.Append( ", WWWY = " );
        builder.Append( this.WWWY.ToString() );
        builder.Append( ", WWWZ = " );
        builder.Append( this.WWWZ.ToString() );
        builder.Append( ", WWWW = " );
        builder.Append( this.WWWW.ToString() );
        return true;
    }
    #region Comparison and Hashing
    public static bool operator !=( TVector4<T> left, TVector4<T> right )
    {
        // Defined as the negation of == so the two operators can never disagree.
        return !( left == right );
    }
    // Both operands are passed by value, so each comparison copies two four-component structs.
    public static bool operator ==( TVector4<T> left, TVector4<T> right )
    {
        // Goes through the strongly typed Equals, so == follows the NaN and null rules described
        // there and does not box either operand.
        return left.Equals( right );
    }
    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="object" />.
    /// </returns>
    public readonly override int GetHashCode()
    {
        // Combines the four component hashes in X, Y, Z, W order. At each step the running value
        // is multiplied by -1521134295 and the next hash is added, so swapping two components
        // changes the result. With int components, whose hash is the value itself, (0, 0, 0, 5)
        // hashes to 5 and (0, 0, 1, 0) hashes to -1521134295. The products overflow by design and
        // wrap under the default unchecked arithmetic. If the project were built with checked
        // arithmetic, large hashes would throw OverflowException. A null component hashes as 0
        // through EqualityComparer<T>.Default. Equals uses the same comparer, so vectors that
        // compare equal always hash equal. If one of the two methods changes, the other must
        // change with it, or dictionary and set lookups break.
        return ( ( ( EqualityComparer<T>.Default.GetHashCode( this.X ) * -1521134295 + EqualityComparer<T>.Default.GetHashCode( this.Y ) ) * -1521134295 + EqualityComparer<T>.Default.GetHashCode( this.Z ) ) * -1521134295 + EqualityComparer<T>.Default.GetHashCode( this.W ) );
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <param name="obj">Another object to compare to.</param>
    /// <returns>
    /// true if <paramref name="obj" /> and this instance are the same type and represent the same value; otherwise, false.
    /// </returns>
    public readonly override bool Equals( object obj )
    {
        // A null obj fails the type test and returns false. So does a boxed vector with a
        // different T. Only a boxed TVector4<T> of the same T reaches the component comparison,
        // and the cast unboxes a copy of it.
        return obj is TVector4<T> && Equals( ( TVector4<T> )obj );
    }
    #endregion
    #region IEquatable

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
    /// </returns>
    public readonly bool Equals(TVector4<T> other)
    {
        // Compares component by component through EqualityComparer<T>.Default and stops at the
        // first mismatch, checking X first. That comparer uses T's own Equals. For float and
        // double, this means a vector holding NaN equals another vector holding NaN in the same
        // place, even though NaN == NaN is false for the bare numbers. Null components equal each
        // other and differ from any non-null value. This must stay in step with GetHashCode.
        return EqualityComparer<T>.Default.Equals( X, other.X ) && EqualityComparer<T>.Default.Equals( Y, other.Y ) && EqualityComparer<T>.Default.Equals( Z, other.Z ) && EqualityComparer<T>.Default.Equals( W, other.W );
    }

    #endregion
    /// <summary>
    /// Deconstructs the current instance into the following variables.
    /// </summary>
    public readonly void Deconstruct( out T X, out T Y, out T Z, out T W )
    {
        // As in the constructor, the out parameters carry the field names, so this. selects the
        // field. Outputs come in X, Y, Z, W order, so var (x, y, z, w) = v lines up with the
        // four-argument constructor.
        X = this.X;
        Y = this.Y;
        Z = this.Z;
        W = this.W;
    }
}
