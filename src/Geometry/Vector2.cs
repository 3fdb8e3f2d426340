/*
 * Vector2 is a two-float value type used both as a math vector and as a zero-size shape, with Y
 * growing downward. Arithmetic, rotation and distance methods work per component and return new
 * values. Apart from the constructor, only the three deserializers and the editor callback assign
 * X and Y in place. Shape queries against another point or a rect are answered here, while queries
 * typed as general shapes are passed to GeometryHelpers. Each writer emits X before Y and each
 * reader expects that order, so a writer and its reader must change together.
 */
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
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ixmeno.Geometry;

/// <summary>
/// A point or offset of two floats. The layout is exactly X then Y, so a pointer to it can be
/// reinterpreted as a System.Numerics.Vector2. Y grows downward, and rotations are
/// counter-clockwise in math terms: (1, 0) turned by π/2 becomes (0, 1).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public struct Vector2 :
    IBounded2DShape,
    IShapeMethods<Vector2>,
    IShapeMethods<Rect>,
    IEquatable<Vector2>, IComparable,
    IComparable<Vector2>,
    IEditable,
    IFormattable,
    IObjectTextSerializable,
    IObjectTextContentDeserializable,
    IBinarySerializable,
    IBinaryContentDeserializable,
    IObjectBitsSerializable,
    IObjectBitsContentDeserializable
{
    #region Constants

    /// <summary>
    /// Equal to default(Vector2), since a struct's fields start at zero.
    /// </summary>
    public static readonly Vector2 Zero = new Vector2(0f, 0f);
    public static readonly Vector2 One = new Vector2(1f, 1f);

    #endregion

    #region Member Variables

    /// <summary>
    /// X must stay declared before Y: the sequential layout that lets a pointer be read as a
    /// System.Numerics.Vector2 depends on this order.
    /// </summary>
    [PortableHash,
    Serialize(InheritMember = true)]
    public float X;

    [PortableHash,
    Serialize(InheritMember = true)]
    public float Y;

    #endregion

    #region Properties

    /// <summary>
    /// Skips the square root, so compare it with a squared threshold; (3, 4) gives 25.
    /// </summary>
    public readonly float LengthSquared
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => X * X + Y * Y;
    }

    /// <summary>
    /// A point is bounded by a zero-size rect at its own location.
    /// </summary>
    public readonly Rect BoundingRect
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new Rect(X, Y, 0f, 0f);
    }

    #endregion

    #region Constructors

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2(float x, float y)
    {
        X = x;
        Y = y;
    }

    #endregion

    #region Overridden Methods

    /// <summary>
    /// Boxed comparisons go through the in-overload, so they get the same NaN handling as the typed
    /// call.
    /// </summary>
    public override readonly bool Equals(object? obj) =>
        obj is Vector2 v && Equals(in v);

    // float.Equals is used, so NaN equals NaN here while == says otherwise.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Equals(in Vector2 v) =>
        X.Equals(v.X) && Y.Equals(v.Y);

    /// <summary>
    /// Generic collections call this explicit member, so hashed and equality-based lookups follow
    /// float.Equals rather than the == operator.
    /// </summary>
    readonly bool IEquatable<Vector2>.Equals(Vector2 other) => Equals(in other);

    /// <summary>
    /// A null or non-Vector2 argument makes the unboxing cast throw instead of returning an
    /// ordering.
    /// </summary>
    readonly int IComparable.CompareTo(object? obj) => CompareTo((Vector2)obj!);

    // Lexicographic: X first, Y breaks ties, the same order as IntVector2.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int CompareTo(in Vector2 v)
    {
        // float.CompareTo sorts NaN below every other value, so sorting stays consistent even with
        // NaN components; (1, 5) against (1, 2) ties on X and returns a positive value from Y.
        int c = X.CompareTo(v.X);
        if (c == 0)
            return Y.CompareTo(v.Y);
        else
            return c;
    }

    readonly int IComparable<Vector2>.CompareTo(Vector2 other) => CompareTo(in other);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override readonly int GetHashCode()
    {
        // Overflow while mixing is intended to wrap, so the block is unchecked to keep it from
        // throwing in checked builds.
        unchecked
        {
            int hashCode = 17;
            // Each step multiplies before adding, so component order matters: (1, 2) and (2, 1)
            // usually hash differently.
            hashCode = hashCode * 23 + X.GetHashCode();
            hashCode = hashCode * 23 + Y.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// The doubled braces print literal braces, so (1, 2) prints as {X=1, Y=2} using the current
    /// culture.
    /// </summary>
    public override readonly string ToString() => $"{{X={X}, Y={Y}}}";
    /// <summary>
    /// The format string applies to each component separately; "F1" on (1, 2) gives {X=1.0, Y=2.0}.
    /// </summary>
    public readonly string ToString(string? format) => $"{{X={X.ToString(format)}, Y={Y.ToString(format)}}}";
    public readonly string ToString(IFormatProvider? provider) => $"{{X={X.ToString(provider)}, Y={Y.ToString(provider)}}}";
    public readonly string ToString(string? format, IFormatProvider? provider) => $"{{X={X.ToString(format, provider)}, Y={Y.ToString(format, provider)}}}";

    #endregion

    #region Measurement

    /// <summary>
    /// Takes the square root of DistanceSquaredTo; from (0, 0) to (3, 4) that is the root of 25,
    /// which is 5.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceTo(in Vector2 v) => MathF.Sqrt(DistanceSquaredTo(in v));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly float DistanceSquaredTo(in Vector2 v)
    {
        // The differences are squared, so their sign, and therefore which point is this, does not
        // affect the result.
        float dx = v.X - X, dy = v.Y - Y;
        return dx * dx + dy * dy;
    }

    /// <summary>
    /// The direction of the offset from this point to v, as atan2(dy, dx). With Y growing
    /// downward, a point straight below gives Direction.Down (π/2).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Direction DirectionTo(in Vector2 v) => new Direction(MathF.Atan2(v.Y - Y, v.X - X));

    /// <summary>
    /// The direction to the nearest point of the line, the foot of the perpendicular.
    /// </summary>
    public readonly Direction DirectionTo(in Line line)
    {
        // If this point already lies on the line, the foot equals this, and Atan2(0, 0) returns 0,
        // so the result is a direction of 0.
        var foot = line.FindClosestPoint(in this);
        return DirectionTo(in foot);
    }

    #endregion

    #region Transformation

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2 RotateAroundOrigin(float radians)
    {
        // SinCos returns sin before cos, but the overload takes cos first, so the order is swapped
        // here on purpose.
        Mathx.SinCos(radians, out float sin, out float cos);
        return RotateAroundOrigin(cos, sin);
    }

    // x' = x·cos − y·sin, y' = x·sin + y·cos.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2 RotateAroundOrigin(float cosRot, float sinRot) =>
        new Vector2(X * cosRot - Y * sinRot, X * sinRot + Y * cosRot);

    /// <summary>
    /// Callers that rotate many points by one angle can use the cos/sin overload and pay for the
    /// trigonometry only once.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2 RotateAround(in Vector2 point, float radians)
    {
        Mathx.SinCos(radians, out float sin, out float cos);
        return RotateAround(in point, cos, sin);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2 RotateAround(in Vector2 point, float cosRot, float sinRot)
    {
        // Shifts so the pivot is the origin, rotates, then shifts back; (2, 0) around (1, 0) by
        // π/2 gives offset (1, 0), then (1, 1).
        float dx = X - point.X, dy = Y - point.Y;
        return new Vector2(point.X + dx * cosRot - dy * sinRot, point.Y + dx * sinRot + dy * cosRot);
    }

    // Exact quarter turns, wrapped into 0..3 like IntVector2.Rotate90: 1 gives (-Y, X).
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2 Rotate90(int rotations) =>
        Mathx.Wrap(rotations, 0, 3) switch
        {
            1 => new Vector2(-Y, X),
            2 => new Vector2(-X, -Y),
            3 => new Vector2(Y, -X),
            _ => this
        };

    /// <summary>
    /// Same shift, rotate, shift-back pattern with exact quarter turns; (2, 0) around (1, 0) once
    /// becomes (1, 1) without float rounding.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2 Rotate90Around(in Vector2 point, int rotations) =>
        (this - point).Rotate90(rotations) + point;

    #endregion

    #region Cardinal Tests

    // Strict comparisons. Above means a smaller Y, since Y grows downward.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsLeftOf(float x) => X < x;
    /// <summary>
    /// A point exactly on the line x fails both IsLeftOf and IsRightOf.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsRightOf(float x) => X > x;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsAbove(float y) => Y < y;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsBelow(float y) => Y > y;

    #endregion

    #region Shape Methods

    // A point holds another point only when they are equal, and a rect only when the rect has
    // shrunk onto it.
    readonly bool IShapeMethods<Vector2>.Contains(in Vector2 s) => Equals(in s);
    readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 s) => Equals(in s);
    readonly bool IShapeMethods<Vector2>.IntersectsWith(in Vector2 s) => Equals(in s);
    readonly IShape? IShapeMethods<Vector2>.FindIntersection(in Vector2 s) => Equals(in s) ? this : null;

    /// <summary>
    /// Uses ==, so any NaN in the rect or point makes this false.
    /// </summary>
    readonly bool IShapeMethods<Rect>.Contains(in Rect s) => s.Width == 0f && s.Height == 0f && s.X == X && s.Y == Y;
    /// <summary>
    /// For a point, being contained, intersecting and having an intersection all come down to the
    /// rect's own Contains, so points on a rect edge follow Rect's rule.
    /// </summary>
    readonly bool IShapeMethods<Rect>.ContainedBy(in Rect s) => s.Contains(in this);
    readonly bool IShapeMethods<Rect>.IntersectsWith(in Rect s) => s.Contains(in this);
    readonly IShape? IShapeMethods<Rect>.FindIntersection(in Rect s) => s.Contains(in this) ? this : null;
    /// <summary>
    /// Distance is symmetric, so the rect's own measure is reused.
    /// </summary>
    readonly float IShapeMethods<Rect>.DistanceTo(in Rect s) => s.DistanceTo(in this);
    readonly float IShapeMethods<Rect>.DistanceSquaredTo(in Rect s) => s.DistanceSquaredTo(in this);

    // Any other shape goes through GeometryHelpers, which hands the question to that shape.
    readonly bool IShapeMethods<IShape>.Contains(in IShape s) => GeometryHelpers.Contains(this, s);
    readonly bool IShapeMethods<IShape>.ContainedBy(in IShape s) => GeometryHelpers.ContainedBy(this, s);
    readonly bool IShapeMethods<IShape>.IntersectsWith(in IShape s) => GeometryHelpers.IntersectsWith(this, s);
    readonly IShape? IShapeMethods<IShape>.FindIntersection(in IShape s) => GeometryHelpers.FindIntersection(this, s);
    readonly float IShapeMethods<IShape>.DistanceTo(in IShape s) => GeometryHelpers.DistanceTo(this, s);
    readonly float IShapeMethods<IShape>.DistanceSquaredTo(in IShape s) => GeometryHelpers.DistanceSquaredTo(this, s);

    /// <summary>
    /// The I2DShape and IBounded2DShape blocks forward exactly as the IShape block does, so all
    /// three interface views give the same answers.
    /// </summary>
    readonly bool IShapeMethods<I2DShape>.Contains(in I2DShape s) => GeometryHelpers.Contains(this, s);
    readonly bool IShapeMethods<I2DShape>.ContainedBy(in I2DShape s) => GeometryHelpers.ContainedBy(this, s);
    readonly bool IShapeMethods<I2DShape>.IntersectsWith(in I2DShape s) => GeometryHelpers.IntersectsWith(this, s);
    readonly IShape? IShapeMethods<I2DShape>.FindIntersection(in I2DShape s) => GeometryHelpers.FindIntersection(this, s);
    readonly float IShapeMethods<I2DShape>.DistanceTo(in I2DShape s) => GeometryHelpers.DistanceTo(this, s);
    readonly float IShapeMethods<I2DShape>.DistanceSquaredTo(in I2DShape s) => GeometryHelpers.DistanceSquaredTo(this, s);

    readonly bool IShapeMethods<IBounded2DShape>.Contains(in IBounded2DShape s) => GeometryHelpers.Contains(this, s);
    readonly bool IShapeMethods<IBounded2DShape>.ContainedBy(in IBounded2DShape s) => GeometryHelpers.ContainedBy(this, s);
    readonly bool IShapeMethods<IBounded2DShape>.IntersectsWith(in IBounded2DShape s) => GeometryHelpers.IntersectsWith(this, s);
    readonly IShape? IShapeMethods<IBounded2DShape>.FindIntersection(in IBounded2DShape s) => GeometryHelpers.FindIntersection(this, s);
    readonly float IShapeMethods<IBounded2DShape>.DistanceTo(in IBounded2DShape s) => GeometryHelpers.DistanceTo(this, s);
    readonly float IShapeMethods<IBounded2DShape>.DistanceSquaredTo(in IBounded2DShape s) => GeometryHelpers.DistanceSquaredTo(this, s);

    #endregion

    #region Serialization

    // A list node stores the value positionally as "0" and "1", anything else goes through the
    // reflective writer. The reader accepts a group keyed "X"/"Y" or a list indexed 0/1.
    readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // List nodes get the compact positional form; the keys "0" and "1" match list[0] and
        // list[1] in the reader.
        if (node is OTListNode list)
        {
            s.WriteToPath(list, "0", X, WriteFlags.None, null, member);
            s.WriteToPath(list, "1", Y, WriteFlags.None, null, member);
        }
        else
            s.ReflectiveWrite(node, this, null, member);
    }
    // X then Y as two singles, the order the readers below expect.
    readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // BinaryWriter writes each single as 4 bytes, so a value takes 8 bytes, the layout
        // ReadVector2 also reads.
        writer.Write(X);
        writer.Write(Y);
    }
    readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // The using disposes the data writer only after both components are written; the
        // ObjectBits reader below takes them in the same order.
        using var _w = node.GetDataWriter();
        _w.Write(X);
        _w.Write(Y);
    }

    /// <summary>
    /// Not readonly, because it fills this instance's fields in place.
    /// </summary>
    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // Any node that is neither a group nor a list falls through to the DeserializeException,
        // which reports the node's path.
        if (source is OTGroupNode g)
        {
            X = s.Read<float>(g["X"], ReadFlags.None, null, member);
            Y = s.Read<float>(g["Y"], ReadFlags.None, null, member);
        }
        else if (source is OTListNode list)
        {
            X = s.Read<float>(list[0], ReadFlags.None, null, member);
            Y = s.Read<float>(list[1], ReadFlags.None, null, member);
        }
        else
            throw new DeserializeException($@"Unable to deserialize a {nameof(Vector2)} from ObjectText node at path ""{source.PathWithFile}"".");
    }
    void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // Must read in the order the binary writer above writes, X then Y.
        X = source.ReadSingle();
        Y = source.ReadSingle();
    }
    void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        using var _r = source.GetDataReader();
        X = _r.ReadSingle();
        Y = _r.ReadSingle();
    }

    /// <summary>
    /// Inline keeps both fields on the member's own row.
    /// </summary>
    readonly EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags) => EditorFormFactor.Inline;
    // The edits land on this copy, so the caller gets them through the returned value.
    object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
    {
        // An outer left-to-right row, made read-only when flags say so, holds two columns of 50%
        // width each, one per component.
        using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0), flags.ReadOnly()))
        {
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
            {
                // The 24-wide label docked left leaves the rest of the column to the edit field.
                gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                // The field is edited by ref on this boxed copy, which is why the result returns
                // through the method's return value.
                gui.SingleEditField(ref X);
            }
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
            {
                gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                gui.SingleEditField(ref Y);
            }
        }

        return this;
    }

    #endregion

    #region Statics

    /// <summary>
    /// The unit vector (cos, sin) of the given angle.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 FromAngle(float radians)
    {
        // With Y growing downward, π/2 gives about (0, 1), pointing down the screen.
        Mathx.SinCos(radians, out float sin, out float cos);
        return new Vector2(cos, sin);
    }

    // The interpolations work per component through Mathx, so t is clamped to [0, 1].
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 Lerp(in Vector2 from, in Vector2 to, float t) =>
        new Vector2(Mathx.Lerp(from.X, to.X, t), Mathx.Lerp(from.Y, to.Y, t));

    /// <summary>
    /// EaseIn, EaseOut and EaseInOut ease each axis on its own with the same t, just as Lerp does.
    /// </summary>
    public static Vector2 EaseIn(in Vector2 from, in Vector2 to, float t) =>
        new Vector2(Mathx.EaseIn(from.X, to.X, t), Mathx.EaseIn(from.Y, to.Y, t));

    public static Vector2 EaseOut(in Vector2 from, in Vector2 to, float t) =>
        new Vector2(Mathx.EaseOut(from.X, to.X, t), Mathx.EaseOut(from.Y, to.Y, t));

    public static Vector2 EaseInOut(in Vector2 from, in Vector2 to, float t) =>
        new Vector2(Mathx.EaseInOut(from.X, to.X, t), Mathx.EaseInOut(from.Y, to.Y, t));

    /// <summary>
    /// Uses float ==, so this can disagree with Equals when a component is NaN.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(in Vector2 v1, in Vector2 v2) => v1.X == v2.X && v1.Y == v2.Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(in Vector2 v1, in Vector2 v2) => v1.X != v2.X || v1.Y != v2.Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 operator +(in Vector2 v1, in Vector2 v2) => new Vector2(v1.X + v2.X, v1.Y + v2.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 operator -(in Vector2 v1, in Vector2 v2) => new Vector2(v1.X - v2.X, v1.Y - v2.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 operator -(in Vector2 v) => new Vector2(-v.X, -v.Y);

    /// <summary>
    /// Component-wise product, not a dot product: (2, 3) * (4, 5) gives (8, 15).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 operator *(in Vector2 v1, in Vector2 v2) => new Vector2(v1.X * v2.X, v1.Y * v2.Y);

    /// <summary>
    /// Division follows IEEE float rules, so a zero component gives infinity or NaN rather than
    /// throwing.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 operator /(in Vector2 v1, in Vector2 v2) => new Vector2(v1.X / v2.X, v1.Y / v2.Y);

    /// <summary>
    /// Scales both components by the same factor; only the vector-then-float order is declared
    /// here.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 operator *(in Vector2 v, float factor) => new Vector2(v.X * factor, v.Y * factor);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 operator /(in Vector2 v, float divisor) => new Vector2(v.X / divisor, v.Y / divisor);

    // Same two packed floats on both sides, so both directions are lossless.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator System.Numerics.Vector2(in Vector2 v) => new System.Numerics.Vector2(v.X, v.Y);

    /// <summary>
    /// The reverse of the conversion above, copying X and Y unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Vector2(in System.Numerics.Vector2 v) => new Vector2(v.X, v.Y);

    #endregion
}
