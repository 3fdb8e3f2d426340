using Ixmeno.Geometry;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using System.Runtime.InteropServices;
using System.Reflection;
using Ixmeno.ObjectText;

namespace Ixmeno.Gui;

/// <summary>
/// A struct used to store four edge paddings.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[StructLayout(LayoutKind.Sequential)]
public struct Borders : IEquatable<Borders>, IObjectTextContentDeserializable
{

    #region Fields
    /// <summary>
    /// The left border.
    /// </summary>
    [Serialize(Optional = true, InheritMember = true)]
    public float Left;

    /// <summary>
    /// The top border.
    /// </summary>
    [Serialize(Optional = true, InheritMember = true)]
    public float Top;

    /// <summary>
    /// The right border.
    /// </summary>
    [Serialize(Optional = true, InheritMember = true)]
    public float Right;

    /// <summary>
    /// The bottom border.
    /// </summary>
    [Serialize(Optional = true, InheritMember = true)]
    public float Bottom;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of this structure.
    /// </summary>
    /// <param name="left">
    /// The left border.
    /// </param>
    /// <param name="top">
    /// The top border.
    /// </param>
    /// <param name="right">
    /// The right border.
    /// </param>
    /// <param name="bottom">
    /// The bottom border.
    /// </param>
    public Borders(float left, float top, float right, float bottom)
    {

        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;

    }

    /// <summary>
    /// Initializes a new instance of this structure.
    /// </summary>
    /// <param name="value">
    /// The left, top, right, and bottom borders.
    /// </param>
    public Borders(float value)
    {

        Left = value;
        Top = value;
        Right = value;
        Bottom = value;

    }
    #endregion

    #region Methods

    /// <summary>
    /// Deconstruction of this struct.
    /// </summary>
    /// <param name="left">
    /// The left of this <see cref="Borders"/> structure.
    /// </param>
    /// <param name="top">
    /// The top of this <see cref="Borders"/> structure.
    /// </param>
    /// <param name="right">
    /// The right of this <see cref="Borders"/> structure.
    /// </param>
    /// <param name="bottom">
    /// The bottom of this <see cref="Borders"/> structure.
    /// </param>
    public readonly void Deconstruct(out float left, out float top, out float right, out float bottom)
    {

        left = Left;
        top = Top;
        right = Right;
        bottom = Bottom;

    }

    /// <summary>
    /// Extends a rectangle by this <see cref="Borders"/> instance.
    /// </summary>
    /// <param name="rect">
    /// The rectangle to extend.
    /// </param>
    /// <returns>
    /// The extended rectangle, where the borders are added to the width and height of the rectangle.
    /// </returns>
    public readonly Rect ExtendRect(Rect rect)
    {

        // Grows the rect outward on every side. The origin moves up and left by Left and Top, and
        // the size grows by both opposing borders. Rect (10, 10, 100, 50) with Borders(2, 3, 4, 5)
        // becomes (8, 7, 106, 58).
        rect.X -= Left;
        rect.Width += Left + Right;
        rect.Y -= Top;
        rect.Height += Top + Bottom;
        return rect;

    }

    /// <summary>
    /// Shrinks a rectangle by this <see cref="Borders"/> instance.
    /// </summary>
    /// <param name="rect">
    /// The rectangle to shrink.
    /// </param>
    /// <returns>
    /// The shrunk rectangle, where the borders are subtracted from the width and height of the rectangle.
    /// </returns>
    public readonly Rect ShrinkRect(Rect rect)
    {

        // Inverse of ExtendRect: (8, 7, 106, 58) with Borders(2, 3, 4, 5) gives back (10, 10, 100,
        // 50). Nothing clamps the result, so borders larger than the rect give a negative size,
        // e.g. width 4 with Left 3 and Right 3 becomes -2.
        rect.X += Left;
        rect.Width -= Left + Right;
        rect.Y += Top;
        rect.Height -= Top + Bottom;
        return rect;

    }
    #endregion

    #region Equality
    /// <summary>
    /// Checks for equality with another object.
    /// </summary>
    /// <param name="obj">
    /// The other object.
    /// </param>
    /// <returns>
    /// True if the object is a Borders object with the same fields, or false if it is not a Borders or has different fields.
    /// </returns>
    public override readonly bool Equals(object obj)
    {

        // Null or any other boxed type returns false. A boxed Borders goes on to the typed
        // overload.
        if (obj is Borders)
        {

            Borders b = (Borders)obj;
            return Equals(b);

        }
        return false;

    }

    /// <summary>
    /// Checks for equality with another object.
    /// </summary>
    /// <param name="b">
    /// The other object.
    /// </param>
    /// <returns>
    /// True if the object has the same fields, or false if it has different fields.
    /// </returns>
    public readonly bool Equals(Borders b)
    {

        // Uses float.Equals, which counts NaN as equal to NaN. A Borders holding NaN therefore
        // equals itself here, while the == operator reports it unequal.
        return this.Left.Equals(b.Left) &&
               this.Top.Equals(b.Top) &&
               this.Right.Equals(b.Right) &&
               this.Bottom.Equals(b.Bottom);

    }

    /// <summary>
    /// Gets the hash code of this border.
    /// </summary>
    /// <returns>
    /// The hash code of this border.
    /// </returns>
    public override readonly int GetHashCode()
    {

        // Unchecked so the multiply-add wraps instead of throwing in a checked build. Fields are
        // mixed in order, so swapping Left and Top changes the hash.
        unchecked
        {

            int hash = 17;
            hash = hash * 23 + Left.GetHashCode();
            hash = hash * 23 + Top.GetHashCode();
            hash = hash * 23 + Right.GetHashCode();
            hash = hash * 23 + Bottom.GetHashCode();
            return hash;

        }

    }

    /// <summary>
    /// Checks for equality of two <see cref="Borders"/> objects.
    /// </summary>
    /// <param name="b1">
    /// The first border map.
    /// </param>
    /// <param name="b2">
    /// The second border map.
    /// </param>
    /// <returns>
    /// True if the individual edge paddings are equal, or false if they are not.
    /// </returns>
    public static bool operator ==(Borders b1, Borders b2)
    {

        // Plain float comparison. A NaN field makes this false even against the same value, unlike
        // Equals.
        return
            b1.Left == b2.Left &&
            b1.Top == b2.Top &&
            b1.Right == b2.Right &&
            b1.Bottom == b2.Bottom;

    }

    /// <summary>
    /// Checks for inequality of two <see cref="Borders"/> objects.
    /// </summary>
    /// <param name="b1">
    /// The first border map.
    /// </param>
    /// <param name="b2">
    /// The second border map.
    /// </param>
    /// <returns>
    /// True if the individual edge paddings are inequal, or false if they are not.
    /// </returns>
    public static bool operator !=(Borders b1, Borders b2)
    {

        // Exact negation of == field by field, including for NaN fields.
        return
            b1.Left != b2.Left ||
            b1.Top != b2.Top ||
            b1.Right != b2.Right ||
            !(b1.Bottom == b2.Bottom);

    }
    #endregion

    #region Operators
    /// <summary>
    /// Adds two borders corresponding fields together.
    /// </summary>
    /// <param name="b1">
    /// The first border map.
    /// </param>
    /// <param name="b2">
    /// The second border map.
    /// </param>
    /// <returns>
    /// The sum of the two border maps. Each field is added.
    /// </returns>
    public static Borders operator +(Borders b1, Borders b2)
    {

        return new Borders(
            b1.Left + b2.Left,
            b1.Top + b2.Top,
            b1.Right + b2.Right,
            b1.Bottom + b2.Bottom);

    }

    /// <summary>
    /// Subtracts two borders corresponding fields.
    /// </summary>
    /// <param name="b1">
    /// The first border map.
    /// </param>
    /// <param name="b2">
    /// The second border map.
    /// </param>
    /// <returns>
    /// The difference of the two border maps. Each field is subtracted.
    /// </returns>
    public static Borders operator -(Borders b1, Borders b2)
    {

        return new Borders(
            b1.Left - b2.Left,
            b1.Top - b2.Top,
            b1.Right - b2.Right,
            b1.Bottom - b2.Bottom);

    }

    /// <summary>
    /// Multiplies two borders corresponding fields together.
    /// </summary>
    /// <param name="b">
    /// The border map.
    /// </param>
    /// <param name="f">
    /// The scalar number.
    /// </param>
    /// <returns>
    /// The product of the two. Each field is multiplied by the scalar.
    /// </returns>
    public static Borders operator *(Borders b, float f)
    {

        return new Borders(
            b.Left * f,
            b.Top * f,
            b.Right * f,
            b.Bottom * f);

    }

    /// <summary>
    /// Divides two borders corresponding fields together.
    /// </summary>
    /// <param name="b"> 
    /// The border map.
    /// </param>
    /// <param name="d">
    /// The scalar number.
    /// </param>
    /// <returns>
    /// The product of the two. Each field is divided by the scalar.
    /// </returns>
    public static Borders operator /(Borders b, float d)
    {

        // Float division never throws. A divisor of 0 gives infinities, or NaN for fields that are
        // also 0.
        return new Borders(
            b.Left / d,
            b.Top / d,
            b.Right / d,
            b.Bottom / d);

    }

    /// <summary>
    /// Multiplies two borders corresponding fields together.
    /// </summary>
    /// <param name="b1">
    /// The first border map.
    /// </param>
    /// <param name="b2">
    /// The second border map.
    /// </param>
    /// <returns>
    /// The product of the two. Each field is multiplied by eachother.
    /// </returns>
    public static Borders operator *(Borders b1, Borders b2)
    {

        return new Borders(
            b1.Left * b2.Left,
            b1.Top * b2.Top,
            b1.Right * b2.Right,
            b1.Bottom * b2.Bottom);

    }

    /// <summary>
    /// Divides two borders corresponding fields together.
    /// </summary>
    /// <param name="b1">
    /// The first border map.
    /// </param>
    /// <param name="b2">
    /// The second border map.
    /// </param>
    /// <returns>
    /// The product of the two. Each field is divided by eachother.
    /// </returns>
    public static Borders operator /(Borders b1, Borders b2)
    {

        // Each field divides by its counterpart. A zero field in the divisor gives infinity or NaN
        // for that field only.
        return new Borders(
            b1.Left / b2.Left,
            b1.Top / b2.Top,
            b1.Right / b2.Right,
            b1.Bottom / b2.Bottom);

    }
    #endregion

    /// <summary>
    /// A zero element.
    /// </summary>
    public static readonly Borders Zero = new(0);

    /// <summary>
    /// Converts this border map to a string.
    /// </summary>
    /// <returns>
    /// A string listing the left, top, right and bottom borders.
    /// </returns>
    public override readonly string ToString() => $"{{Left={Left},Top={Top},Right={Right},Bottom={Bottom}}}";

    /// <summary>
    /// Accepts three shapes: a single value applied to all four edges, a list in left, top, right,
    /// bottom order, or a node with named members.
    /// </summary>
    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker, MemberInfo member)
    {
        if (source is OTFieldNode node)
        {

            float v = s.Read<float>(node, member: member);
            Left = v;
            Top = v;
            Right = v;
            Bottom = v;

        }
        else if (source is OTListNode list)
        {

            // Only indices 0 to 3 are read, so extra list entries are ignored.
            Left = s.Read<float>(list[0], member: member);
            Top = s.Read<float>(list[1], member: member);
            Right = s.Read<float>(list[2], member: member);
            Bottom = s.Read<float>(list[3], member: member);

        }
        else
        {

            // Each named member is optional and defaults to 0, so a node with only Left = 5 reads
            // as (5, 0, 0, 0).
            Left = s.ReadOptionalFromPath(source, "Left", 0f, member: member);
            Top = s.ReadOptionalFromPath(source, "Top", 0f, member: member);
            Right = s.ReadOptionalFromPath(source, "Right", 0f, member: member);
            Bottom = s.ReadOptionalFromPath(source, "Bottom", 0f, member: member);

        }
    }
}
