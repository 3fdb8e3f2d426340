/*
 * Stores a two-component integer vector in two public mutable fields and gives it arithmetic,
 * ordering, hashing, geometry helpers, conversions, serialization and an editor. Arithmetic is
 * component-wise throughout, and the by-value generic-math operator members forward to the
 * in-parameter operators so both paths give the same results. Each serializer writes X before Y
 * and its matching reader reads in that same order, so the two must change together. The editor
 * hook edits the fields of its own copy through ref and returns that copy boxed, which is how the
 * edited value gets back to the caller.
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
using Ixmeno.SourceGenerators;
using System;
using System.Drawing;
using System.IO;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;

#region Structs

[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[GenerateSwizzles(new[] { "X", "Y" }, nameof(IntVector2), new[] { "X", "Y" })]
[GenerateSwizzles(new[] { "X", "Y" }, nameof(IntVector3), new[] { "X", "Y", "Z" })]
[GenerateSwizzles(new[] { "X", "Y" }, nameof(IntVector4), new[] { "X", "Y", "Z", "W" })]
public partial struct                                IntVector2 :
    IEquatable<IntVector2>, IComparable,
    IComparable<IntVector2>,
    IEditable,
    IFormattable,
    IObjectTextSerializable,
    IObjectTextContentDeserializable,
    IBinarySerializable,
    IBinaryContentDeserializable,
    IObjectBitsSerializable,
    IObjectBitsContentDeserializable,
    IEqualityOperators<IntVector2, IntVector2, bool>,
    IAdditionOperators<IntVector2, IntVector2, IntVector2>,
    ISubtractionOperators<IntVector2, IntVector2, IntVector2>,
    IUnaryNegationOperators<IntVector2, IntVector2>,
    IMultiplyOperators<IntVector2, IntVector2, IntVector2>,
    IDivisionOperators<IntVector2, IntVector2, IntVector2>,
    IModulusOperators<IntVector2, IntVector2, IntVector2>,
    IMultiplyOperators<IntVector2, int, IntVector2>,
    IDivisionOperators<IntVector2, int, IntVector2>,
    IModulusOperators<IntVector2, int, IntVector2>,
    IAdditiveIdentity<IntVector2, IntVector2>,
    IMultiplicativeIdentity<IntVector2, IntVector2>
{
    #region Constants

    // These two constants are the values returned by the AdditiveIdentity and
    // MultiplicativeIdentity interface members below.
    public static readonly IntVector2 Zero = new IntVector2(0);
    public static readonly IntVector2 One = new IntVector2(1, 1);

    #endregion

    #region Member Variables

    // X and Y are the only instance state, and every equality, hashing, ordering and serializer
    // member reads exactly these two fields.
    [PortableHash,
    Serialize(InheritMember = true)]
    public int X;

    [PortableHash,
    Serialize(InheritMember = true)]
    public int Y;

    #endregion

    #region Properties

    static IntVector2 IAdditiveIdentity<IntVector2, IntVector2>.AdditiveIdentity => Zero;
    static IntVector2 IMultiplicativeIdentity<IntVector2, IntVector2>.MultiplicativeIdentity => One;
    // The sign of each component picks the quadrant, with negative Y counting as top; a zero
    // component counts as non-negative, so Zero is BottomRight and (-1, 5) is BottomLeft.
    public readonly Quadrant Quadrant
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            if (X < 0)
            {
                if (Y < 0)
                    return Quadrant.TopLeft;
                else
                    return Quadrant.BottomLeft;
            }
            else if (Y < 0)
                return Quadrant.TopRight;
            else
                return Quadrant.BottomRight;
        }
    }

    #endregion

    #region Constructors

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector2(int x, int y)
    {
        X = x;
        Y = y;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IntVector2(int xy) : this(xy, xy) { }

    #endregion

    #region Deconstructors

    // Lets callers write var (x, y) = v.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly void Deconstruct(out int x, out int y)
    {
        x = X;
        y = Y;
    }

    #endregion

    #region Overridden Methods

    // Any object that is not a boxed IntVector2, including null, compares unequal.
    public override readonly bool Equals(object? obj) =>
        obj is IntVector2 v && Equals(in v);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Equals(in IntVector2 v) =>
        X.Equals(v.X) && Y.Equals(v.Y);

    bool IEquatable<IntVector2>.Equals(IntVector2 other) => Equals(in other);

    // The cast unboxes directly, so a null argument throws NullReferenceException and any other
    // type throws InvalidCastException instead of returning a result.
    readonly int IComparable.CompareTo(object? obj) => CompareTo((IntVector2)obj!);

    // Ordering is lexicographic: X decides first and Y only breaks ties, so (1, 5) sorts before
    // (2, 0) and (1, 2) before (1, 3).
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int CompareTo(in IntVector2 v)
    {
        int c = X.CompareTo(v.X);
        if (c == 0)
            return Y.CompareTo(v.Y);
        else
            return c;
    }

    int IComparable<IntVector2>.CompareTo(IntVector2 other) => CompareTo(in other);

    // Folds the fields with seed 17 and multiplier 23, wrapping on overflow; for (1, 2) this gives
    // (17*23+1)*23+2 = 9018.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override readonly int GetHashCode()
    {
        unchecked
        {
            int hashCode = 17;
            hashCode = hashCode * 23 + X.GetHashCode();
            hashCode = hashCode * 23 + Y.GetHashCode();
            return hashCode;
        }
    }

    // Produces the same result as Rotate90(1): (2, 3) becomes (-3, 2).
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly IntVector2 Perp() =>
        new IntVector2(-Y, X);

    // The count goes through Mathx.Wrap with bounds 0 and 3, and each step is a quarter turn: case
    // 1 sends (1, 0) to (0, 1), case 2 negates both components, case 3 sends (1, 0) to (0, -1),
    // and any other result returns the vector unchanged.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly IntVector2 Rotate90(int rotations) =>
        Mathx.Wrap(rotations, 0, 3) switch
        {
            1 => new IntVector2(-Y, X),
            2 => new IntVector2(-X, -Y),
            3 => new IntVector2(Y, -X),
            _ => this
        };

    // Moves the pivot to the origin, rotates, then moves back; (3, 1) around (1, 1) with one
    // rotation goes (2, 0) to (0, 2) to (1, 3).
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly IntVector2 Rotate90Around(in IntVector2 point, int rotations) =>
        (this - point).Rotate90(rotations) + point;

    // Computes v - 2(v·n)n, which is a true mirror only when the normal has length 1; with normal
    // (0, 1), (3, 4) has d = 4 and becomes (3, -4).
    public readonly IntVector2 Reflect(in IntVector2 normal)
    {
        IntVector2 v = this;
        int d = Dot(in normal);
        v.X -= 2 * d * normal.X;
        v.Y -= 2 * d * normal.Y;
        return v;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int Dot(in IntVector2 v) =>
        X * v.X +
        Y * v.Y;

    // Returns the z-component of the 3D cross product, whose sign tells which way v turns from
    // this vector; (1, 0) crossed with (0, 1) is 1, and the reverse is -1.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int Cross(in IntVector2 v) =>
        X * v.Y -
        v.X * Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int ManhattanDistanceTo(in IntVector2 v) =>
        Mathx.Abs(X - v.X) +
        Mathx.Abs(Y - v.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int ManhattanDistanceTo(in IntRect r) => r.ManhattanDistanceTo(in this);

    // The doubled braces are escapes, so (1, 2) prints as {X=1 ,Y=2}.
    public override readonly string ToString() => $"{{X={X} ,Y={Y}}}";
    public readonly string ToString(string format) => $"{{X={X.ToString(format)} ,Y={Y.ToString(format)}}}";
    public readonly string ToString(IFormatProvider provider) => $"{{X={X.ToString(provider)} ,Y={Y.ToString(provider)}}}";
    public readonly string ToString(string format, IFormatProvider provider) => $"{{X={X.ToString(format, provider)} ,Y={Y.ToString(format, provider)}}}";

    #endregion

    #region Serialization

    // A list node gets positional children "0" and "1", which match the list branch of
    // ReadContentFrom; any other node falls back to reflective writing of the attributed fields.
    readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        if (node is OTListNode list)
        {
            s.WriteToPath(list, "0", X, WriteFlags.None, null, member);
            s.WriteToPath(list, "1", Y, WriteFlags.None, null, member);
        }
        else
            s.ReflectiveWrite(node, this, null, member);
    }
    // Writes exactly eight bytes as two Int32 values, X then Y, in the order the binary
    // ReadContentFrom consumes them.
    readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
    {
        writer.Write(X);
        writer.Write(Y);
    }
    readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // The using disposes the data writer when the method returns, after both values are
        // written.
        using var _w = node.GetDataWriter();
        _w.Write(X);
        _w.Write(Y);
    }

    // Accepts either a group node keyed "X" and "Y" or a list node indexed 0 and 1, so both the
    // reflective and the list form written above read back; any other node kind throws
    // DeserializeException naming the node's path.
    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        if (source is OTGroupNode g)
        {
            X = s.Read<int>(g["X"], ReadFlags.None, null, member);
            Y = s.Read<int>(g["Y"], ReadFlags.None, null, member);
        }
        else if (source is OTListNode list)
        {
            X = s.Read<int>(list[0], ReadFlags.None, null, member);
            Y = s.Read<int>(list[1], ReadFlags.None, null, member);
        }
        else
            throw new DeserializeException($@"Unable to deserialize an {nameof(IntVector2)} from ObjectText node at path ""{source.PathWithFile}"".");
    }
    // Reads the two Int32 values back in the same X-then-Y order the binary WriteTo uses.
    void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        X = source.ReadInt32();
        Y = source.ReadInt32();
    }
    void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // The values must be read in the same order the ObjectBits WriteTo wrote them.
        using var _r = source.GetDataReader();
        X = _r.ReadInt32();
        Y = _r.ReadInt32();
    }

    #endregion

    #region Statics

    // Min and Max work per component, so the result can mix the two inputs: Min((1, 5), (3, 2)) is
    // (1, 2).
    public static IntVector2 Min(in IntVector2 a, in IntVector2 b) => new IntVector2(Mathx.Min(a.X, b.X), Mathx.Min(a.Y, b.Y));
    public static IntVector2 Max(in IntVector2 a, in IntVector2 b) => new IntVector2(Mathx.Max(a.X, b.X), Mathx.Max(a.Y, b.Y));
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 Lerp(in IntVector2 from, in IntVector2 to, double t)
    {
        // Clamps t to the range 0 to 1, so the result never passes either endpoint.
        t = Mathx.Min(Mathx.Max(t, 0.0d), 1.0d);
        // Each step is truncated toward zero by the int cast, so from (0, 0) to (5, -5) at t = 0.5
        // gives 2.5 and -2.5, which become (2, -2).
        return new IntVector2(from.X + (int)((to.X - from.X) * t), from.Y + (int)((to.Y - from.Y) * t));
    }

    // Compares the same two fields as Equals, so == and Equals always agree.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(in IntVector2 v1, in IntVector2 v2) =>
        v1.X == v2.X &&
        v1.Y == v2.Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(in IntVector2 v1, in IntVector2 v2) =>
        v1.X != v2.X ||
        v1.Y != v2.Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator +(in IntVector2 v1, in IntVector2 v2) => new IntVector2(v1.X + v2.X, v1.Y + v2.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator -(in IntVector2 v1, in IntVector2 v2) => new IntVector2(v1.X - v2.X, v1.Y - v2.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator -(in IntVector2 v) => new IntVector2(-v.X, -v.Y);
    // Forwards the by-value generic-math negation to the in-parameter operator above.
    static IntVector2 IUnaryNegationOperators<IntVector2, IntVector2>.operator -(IntVector2 value) => -value;

    // The generic-math interfaces take their operands by value; these forward to the in-parameter
    // operators above and below.
    static bool IEqualityOperators<IntVector2, IntVector2, bool>.operator ==(IntVector2 left, IntVector2 right) => left == right;
    static bool IEqualityOperators<IntVector2, IntVector2, bool>.operator !=(IntVector2 left, IntVector2 right) => left != right;
    static IntVector2 IAdditionOperators<IntVector2, IntVector2, IntVector2>.operator +(IntVector2 left, IntVector2 right) => left + right;
    static IntVector2 ISubtractionOperators<IntVector2, IntVector2, IntVector2>.operator -(IntVector2 left, IntVector2 right) => left - right;
    static IntVector2 IMultiplyOperators<IntVector2, IntVector2, IntVector2>.operator *(IntVector2 left, IntVector2 right) => left * right;
    static IntVector2 IDivisionOperators<IntVector2, IntVector2, IntVector2>.operator /(IntVector2 left, IntVector2 right) => left / right;
    static IntVector2 IModulusOperators<IntVector2, IntVector2, IntVector2>.operator %(IntVector2 left, IntVector2 right) => left % right;
    static IntVector2 IMultiplyOperators<IntVector2, int, IntVector2>.operator *(IntVector2 left, int right) => left * right;
    static IntVector2 IDivisionOperators<IntVector2, int, IntVector2>.operator /(IntVector2 left, int right) => left / right;
    static IntVector2 IModulusOperators<IntVector2, int, IntVector2>.operator %(IntVector2 left, int right) => left % right;

    // Multiplies component by component rather than as a dot product: (2, 3) * (4, 5) is (8, 15).
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator *(in IntVector2 v1, in IntVector2 v2) => new IntVector2(v1.X * v2.X, v1.Y * v2.Y);

    // Uses integer division per component, truncating toward zero, so (7, -7) / (2, 2) is (3, -3);
    // a zero component in the denominator throws DivideByZeroException.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator /(in IntVector2 numerator, in IntVector2 denominator) => new IntVector2(numerator.X / denominator.X, numerator.Y / denominator.Y);

    // The remainder takes the sign of the numerator, so (7, -7) % (3, 3) is (1, -1).
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator %(in IntVector2 numerator, in IntVector2 denominator) => new IntVector2(numerator.X % denominator.X, numerator.Y % denominator.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator *(in IntVector2 v, int factor) => new IntVector2(v.X * factor, v.Y * factor);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator *(int factor, in IntVector2 v) => new IntVector2(factor * v.X, factor * v.Y);

    // Divides both components by the same scalar with integer truncation; a zero denominator
    // throws DivideByZeroException.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator /(in IntVector2 numerator, int denominator) => new IntVector2(numerator.X / denominator, numerator.Y / denominator);

    // Divides the scalar by each component in turn, so 12 / (3, 4) is (4, 3).
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator /(int numerator, in IntVector2 denominator) => new IntVector2(numerator / denominator.X, numerator / denominator.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator %(in IntVector2 numerator, int denominator) => new IntVector2(numerator.X % denominator, numerator.Y % denominator);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IntVector2 operator %(int numerator, in IntVector2 denominator) => new IntVector2(numerator % denominator.X, numerator % denominator.Y);

    // Conversions from float-based types are explicit because the int cast drops the fractional
    // part toward zero: (1.9, -1.9) becomes (1, -1).
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator IntVector2(in PointF p) => new IntVector2((int)p.X, (int)p.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator IntVector2(in Point p) => new IntVector2(p.X, p.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator IntVector2(in SizeF s) => new IntVector2((int)s.Width, (int)s.Height);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator IntVector2(in Size s) => new IntVector2(s.Width, s.Height);
    // Conversions into float types are implicit, but float holds integers exactly only up to 2^24,
    // so larger components can come back rounded.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator PointF(in IntVector2 v) => new PointF(v.X, v.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Point(in IntVector2 v) => new Point(v.X, v.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator SizeF(in IntVector2 v) => new SizeF(v.X, v.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Size(in IntVector2 v) => new Size(v.X, v.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Vector2(in IntVector2 v) => new Vector2(v.X, v.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator IntVector2(in Vector2 v) => new IntVector2((int)v.X, (int)v.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator (int X, int Y)(in IntVector2 v) => (v.X, v.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator IntVector2(in (int X, int Y) tuple) => new IntVector2(tuple.X, tuple.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator TVector2<int>(in IntVector2 v) => new TVector2<int>(v.X, v.Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator IntVector2(in TVector2<int> v) => new IntVector2(v.X, v.Y);

    // Tells the editor to draw this value inline rather than in a separate form.
    readonly EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags) => EditorFormFactor.Inline;
    object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
    {
        // The outer region lays the two halves left to right and is given flags.ReadOnly(), so
        // that setting covers both fields.
        using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0), flags.ReadOnly()))
        {
            // Each half takes 50 percent of the width, with a fixed 24-wide label docked left and
            // the edit field filling the rest.
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
            {
                gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                // The edit field writes straight into this struct's own X through ref.
                gui.Int32EditField(ref X);
            }
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
            {
                gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                gui.Int32EditField(ref Y);
            }
        }

        // Returns this copy boxed, because edits made through ref change only this copy and not
        // the caller's value.
        return this;
    }

    #endregion
}

#endregion
