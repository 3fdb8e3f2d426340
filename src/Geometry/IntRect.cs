/*
 * Represents an axis-aligned integer rectangle as a top-left corner (X, Y) plus a Width and
 * Height, and computes every edge, corner, center and range view from those four fields instead of
 * storing it. The edge setters move one side and keep the opposite side fixed, so code that sets
 * several edges must set Left before Right and Top before Bottom on a known starting value, as the
 * ObjectText reader and the LTRB editor do. Point containment and cell enumeration treat the
 * rectangle as half-open cells (Left to Right - 1, Top to Bottom - 1), while edge-to-edge tests
 * compare the raw edge values. The binary and ObjectBits serializers write and read the same four
 * ints in X, Y, Width, Height order, and ObjectText accepts several key layouts. Conversions to
 * and from System.Drawing rectangles and an inline editor GUI complete the type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ixmeno.Developer.Editing;
using Ixmeno.Gui.Quick;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry
{
    [ReflectiveSerialization(Explicit = true)]
    [ReflectivePortableHashing(Explicit = true)]
    public struct IntRect : IEquatable<IntRect>, IComparable, IComparable<IntRect>, IEnumerable<IntVector2>, IEditable, IFormattable,
        IObjectTextSerializable, IBinarySerializable, IObjectBitsSerializable,
        IObjectTextContentDeserializable, IBinaryContentDeserializable, IObjectBitsContentDeserializable
    {
        /// <summary>
        /// Equal to default(IntRect): all four fields are zero, so it sits at the origin with no
        /// area and enumerates no cells.
        /// </summary>
        public static readonly IntRect Zero = default;

        /// <summary>
        /// X and Y are the top-left corner; Width and Height are signed and may be negative, which
        /// IsRegular reports and Regularize removes.
        /// </summary>
        [Serialize(InheritMember = true)]
        [PortableHash]
        public int X;
        [Serialize(InheritMember = true)]
        [PortableHash]
        public int Y;
        [Serialize(InheritMember = true)]
        [PortableHash]
        public int Width;
        [Serialize(InheritMember = true)]
        [PortableHash]
        public int Height;

        #region Instance Properties

        /// <summary>
        /// Setting Left keeps Right where it was, because Width is recomputed from the old Right
        /// before X moves. For X=2, Width=5 (Right 7), setting Left=4 gives Width=7-4=3 and X=4, so
        /// Right stays 7.
        /// </summary>
        public int Left
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => X;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // This must run before X changes because Right reads X; swapping the two lines
                // would keep Width and move Right instead.
                Width = Right - value;
                X = value;
            }
        }

        /// <summary>
        /// Right is not stored; setting it changes only Width and leaves Left fixed, so it reads
        /// the current X and must come after any change to X that should count.
        /// </summary>
        public int Right
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => X + Width;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => Width = value - X;
        }

        /// <summary>
        /// Same rule as Left on the vertical axis: Height is recomputed from the old Bottom before
        /// Y moves, so Bottom stays fixed.
        /// </summary>
        public int Top
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => Y;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                Height = Bottom - value;
                Y = value;
            }
        }

        /// <summary>
        /// Setting Bottom changes only Height relative to the current Y; for example Y=3 and
        /// Bottom=10 give Height=7.
        /// </summary>
        public int Bottom
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => Y + Height;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => Height = value - Y;
        }

        /// <summary>
        /// Moving the location shifts the whole rectangle; Width and Height are untouched, so Right
        /// and Bottom move with it.
        /// </summary>
        public IntVector2 Location
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => new(X, Y);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        /// <summary>
        /// Resizing keeps the top-left corner fixed, so Right and Bottom move.
        /// </summary>
        public IntVector2 Size
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => new(Width, Height);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                Width = value.X;
                Height = value.Y;
            }
        }

        public Range<int> XRange
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => new(Left, Right);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // X is set first because the Right setter computes Width as Max minus the current
                // X; for Min=2 and Max=9 the result is X=2 and Width=7.
                X = value.Min;
                Right = value.Max;
            }
        }

        public Range<int> YRange
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => new(Top, Bottom);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // Y comes before Bottom for the same reason: Height becomes Max minus the new Y.
                Y = value.Min;
                Bottom = value.Max;
            }
        }

        /// <summary>
        /// Uses integer division, which truncates toward zero: for X=0 and Width=5 the center X is
        /// 2, and for Width=-5 it is -2. The setter moves the rectangle so its center lands on the
        /// given point and keeps the size. CenteredOn places rectangles with the same offset, so
        /// this getter returns the point that CenteredOn was given.
        /// </summary>
        public IntVector2 IntCenter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => new(X + (Width / 2), Y + (Height / 2));

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                X = value.X - (Width / 2);
                Y = value.Y - (Height / 2);
            }
        }

        /// <summary>
        /// Returns the area (width * height) of the rectangle.
        /// </summary>
        public readonly int Area
        {
            // Width and Height are multiplied as signed ints, so a rectangle with exactly one
            // negative side has a negative area and one with two negative sides has a positive
            // area.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Width * Height;
        }

        /// <summary>
        /// Returns the perimeter of the rectangle = 2 * width + 2 * height.
        /// </summary>
        public readonly int Perimeter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (Width * 2) + (Height * 2);
        }

        /// <summary>
        /// Returns <see langword="true"/> if rectangle has non-negative width and non-negative height.
        /// </summary>
        public readonly bool IsRegular
        {
            // A zero width or height still counts as regular, so empty rectangles pass this test.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Width >= 0 && Height >= 0;
        }

        /// <summary>
        /// Returns location of the top left corner of the rectangle.
        /// </summary>
        public readonly IntVector2 TopLeft
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new(Left, Top);
        }

        /// <summary>
        /// Returns location of the top right corner of the rectangle.
        /// </summary>
        public readonly IntVector2 TopRight
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new(Right, Top);
        }

        /// <summary>
        /// Returns location of the bottom left corner of the rectangle.
        /// </summary>
        public readonly IntVector2 BottomLeft
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new(Left, Bottom);
        }

        /// <summary>
        /// Returns location of the bottom right corner of the rectangle.
        /// </summary>
        public readonly IntVector2 BottomRight
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new(Right, Bottom);
        }

        #endregion Instance Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="IntRect"/> struct
        /// representing rectangle with the specified position, width and height.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect(int x, int y, int width, int height)
        {
            // No validation: a negative Width or Height is stored as given.
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="IntRect"/> struct
        /// representing rectangle with positions stored in <see cref="IntVector2"/> structs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect(in IntVector2 point, in IntVector2 size)
        {
            // Copies the point into X and Y and the size vector's X and Y into Width and Height,
            // with no checks.
            X = point.X;
            Y = point.Y;
            Width = size.X;
            Height = size.Y;
        }

        #endregion Constructors

        #region Comparison Operators

        /// <summary>
        /// Null, or any boxed value other than an IntRect, compares unequal; otherwise all four
        /// fields must match.
        /// </summary>
        public override readonly bool Equals(object obj) => obj is IntRect r && Equals(in r);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(in IntRect r)
            => X.Equals(r.X) && Y.Equals(r.Y) && Width.Equals(r.Width) && Height.Equals(r.Height);

        /// <summary>
        /// Forwards to the by-reference overload and gives the same memberwise result.
        /// </summary>
        bool IEquatable<IntRect>.Equals(IntRect other)
            => Equals(in other);

        /// <summary>
        /// Unboxes the argument, so a null argument throws NullReferenceException and an object of
        /// another type throws InvalidCastException instead of returning a sign.
        /// </summary>
        readonly int IComparable.CompareTo(object obj)
            => this.CompareTo((IntRect)obj);

        /// <summary>
        /// Orders lexicographically by X, then Y, then Width, then Height; a later field matters
        /// only when all earlier ones tie. For (1,5,0,0) against (2,0,0,0), the X comparison alone
        /// decides and returns a negative value.
        /// </summary>
        public readonly int CompareTo(in IntRect r)
        {
            int result = X.CompareTo(r.X);
            if (result != 0) return result;
            result = Y.CompareTo(r.Y);
            if (result != 0) return result;
            result = Width.CompareTo(r.Width);
            if (result != 0) return result;
            return Height.CompareTo(r.Height);
        }

        int IComparable<IntRect>.CompareTo(IntRect other)
            => CompareTo(in other);


        /// <summary>
        /// Combines the four field hashes with the multiply-by-23-and-add pattern seeded with 17.
        /// Equal rectangles hash equally, and rectangles with swapped fields such as (1,2,...) and
        /// (2,1,...) usually differ.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override readonly int GetHashCode()
        {
            // unchecked lets the running product wrap on overflow instead of throwing in builds
            // that enable overflow checking.
            unchecked
            {
                int hash = 17;
                hash = (hash * 23) + X.GetHashCode();
                hash = (hash * 23) + Y.GetHashCode();
                hash = (hash * 23) + Width.GetHashCode();
                hash = (hash * 23) + Height.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Half-open test: Left and Top are inside, Right and Bottom are not. A 3 by 2 rectangle at
        /// the origin contains x 0 to 2 and y 0 to 1, and a zero-width rectangle contains no point.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Contains(in IntVector2 p)
            => p.X >= Left && p.X < Right
            && p.Y >= Top && p.Y < Bottom;

        /// <summary>
        /// Unlike the point test, edges compare inclusively here, so a rectangle contains itself
        /// and any rectangle that shares its edges.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Contains(in IntRect r)
            => r.Left >= Left && r.Right <= Right
            && r.Top >= Top && r.Bottom <= Bottom;

        /// <summary>
        /// Checks if given rectangle intersects this rectangle.
        /// </summary>
        /// <returns><see langword="true"/> if rectangle intersects; <see langword="false"/> otherwise.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool IntersectsWith(in IntRect rect)
            => Right > rect.Left && Left < rect.Right &&
               Bottom > rect.Top && Top < rect.Bottom;

        /// <summary>
        /// Finds the common region of given rectangle and this rectangle.
        /// </summary>
        /// <returns>The intersection rectangle; <see langword="null"/> if the rectangles do not overlap.</returns>
        public readonly IntRect? FindIntersection(in IntRect rect)
        {
            // Builds the candidate from the larger of the two Left and Top values and the smaller
            // of the two Right and Bottom values. The initializer starts from a default rectangle,
            // and the order matters: Left is assigned before Right and Top before Bottom, so each
            // far edge is set after its near edge has fixed X or Y. For this = (0,0,5,5) and rect
            // = (3,2,5,5), Left=3 gives Width=-3 and X=3, then Right=5 gives Width=2, and the
            // vertical steps give (3,2,2,3).
            IntRect result = new()
            {
                Left = Left >= rect.Left ? Left : rect.Left,
                Right = Right <= rect.Right ? Right : rect.Right,
                Top = Top >= rect.Top ? Top : rect.Top,
                Bottom = Bottom <= rect.Bottom ? Bottom : rect.Bottom,
            };

            // Only a strictly inverted result is rejected. Rectangles that only touch along an
            // edge therefore yield a non-null rectangle of zero width or height, while
            // IntersectsWith uses strict comparisons and reports false for the same pair.
            return (result.Left > result.Right || result.Top > result.Bottom)
                ? null
                : new IntRect?(result);
        }

        #endregion Comparison Operators

        #region Math Operations

        /// <summary>
        /// Inflates the rectangle by the specified vector,
        /// that is left and right sides of the rectangle will be extended further by x units,
        /// and top and bottom sides by y units.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly IntRect Inflate(int x, int y)
            => new(X - x, Y - y, Width + (x * 2), Height + (y * 2));

        /// <summary>
        /// Inflates the rectangle by the specified vector,
        /// that is left and right sides of the rectangle will be extended further by X units,
        /// and top and bottom sides by Y units.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly IntRect Inflate(in IntVector2 size)
            => Inflate(size.X, size.Y);

        /// <summary>
        /// Inflates the rectangle by the specified vector,
        /// that is left and right sides of the rectangle will be extended further by amount units,
        /// and top and bottom sides by amount units.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly IntRect Inflate(int amount)
            => Inflate(amount, amount);

        /// <summary>
        /// Changes rect if necessary to R.Width >= 0 and R.Height >= 0
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly IntRect Regularize()
        {
            // Works on a copy, so the instance is left unchanged and the normalized value is
            // returned.
            IntRect r = this;
            if (r.Width < 0)
            {
                // X must move before Width is negated because Right reads the still-negative
                // Width. X=5 with Width=-3 gives X=2, then Width=3, which covers the same span
                // from 2 to 5.
                r.X = r.Right;
                r.Width = -r.Width;
            }
            if (r.Height < 0)
            {
                // Same step vertically: Y takes the old Bottom before Height flips sign.
                r.Y = r.Bottom;
                r.Height = -r.Height;
            }
            return r;
        }

        /// <summary>
        /// Pulls a point onto the nearest cell inside the half-open rectangle, so the far limits
        /// are Right - 1 and Bottom - 1. For (0,0,4,3), the point (9,-2) becomes (3,0). The result
        /// lies inside only when Width and Height are positive.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly IntVector2 ClampPoint(IntVector2 point)
        {
            if (point.X < Left)
                point.X = Left;
            else if (point.X >= Right)
                point.X = Right - 1;

            if (point.Y < Top)
                point.Y = Top;
            else if (point.Y >= Bottom)
                point.Y = Bottom - 1;

            return point;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly IntRect Rotate90(int rotations)
        {
            // Builds the new rectangle from the location and the size, each passed through
            // IntVector2.Rotate90 with the same count. Regularize then turns any negative width or
            // height from the rotated size into a positive one and moves X or Y to the opposite
            // edge.
            var r = new IntRect(Location.Rotate90(rotations), Size.Rotate90(rotations));

            return r.Regularize();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly IntRect Rotate90Around(in IntVector2 point, int rotations)
        {
            // As in Rotate90, but the corner is rotated about the given point while the size is
            // rotated as a plain vector, and the result is regularized the same way.
            var r = new IntRect(Location.Rotate90Around(in point, rotations), Size.Rotate90(rotations));

            return r.Regularize();
        }

        /// <summary>
        /// Sums the horizontal and vertical gaps from the point to the rectangle. Edges count
        /// inclusively here, so a point with X equal to Right has no horizontal gap even though
        /// Contains excludes it. For (0,0,4,4) and the point (7,-2): deltaX = 7 - 4 = 3, deltaY = 0
        /// - (-2) = 2, and the result is 5.
        /// </summary>
        public readonly int ManhattanDistanceTo(in IntVector2 point)
        {
            int deltaX;
            if (point.X < Left)
                deltaX = Left - point.X;
            else if (point.X > Right)
                deltaX = point.X - Right;
            else
                deltaX = 0;

            int deltaY;
            if (point.Y < Top)
                deltaY = Top - point.Y;
            else if (point.Y > Bottom)
                deltaY = point.Y - Bottom;
            else
                deltaY = 0;

            return deltaX + deltaY;
        }

        /// <summary>
        /// Measures the gap between facing edges on each axis; spans that overlap or touch give
        /// zero on that axis. For (0,0,2,2) and (5,3,1,1): deltaX = 5 - 2 = 3, deltaY = 3 - 2 = 1,
        /// and the result is 4.
        /// </summary>
        public readonly int ManhattanDistanceTo(in IntRect rect)
        {
            int deltaX;
            if (rect.Right < Left)
                deltaX = Left - rect.Right;
            else if (rect.Left > Right)
                deltaX = rect.Left - Right;
            else
                deltaX = 0;

            int deltaY;
            if (rect.Bottom < Top)
                deltaY = Top - rect.Bottom;
            else if (rect.Top > Bottom)
                deltaY = rect.Top - Bottom;
            else
                deltaY = 0;

            return deltaX + deltaY;
        }

        #endregion Math Operations

        #region printing / string stuff

        /// <summary>
        /// The doubled braces in the interpolated string are literal braces, so (1,2,3,4) prints as
        /// {X=1, Y=2, Width=3, Height=4}.
        /// </summary>
        public override readonly string ToString()
            => $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";

        /// <summary>
        /// Applies the same numeric format string to each field with the current culture; the
        /// two-argument overload below combines a format and a provider.
        /// </summary>
        public readonly string ToString(string format)
            => $"{{X={X.ToString(format)}, Y={Y.ToString(format)}, Width={Width.ToString(format)}, Height={Height.ToString(format)}}}";

        /// <summary>
        /// Formats each field with the provider's culture and the default numeric format.
        /// </summary>
        public readonly string ToString(IFormatProvider provider)
            => $"{{X={X.ToString(provider)}, Y={Y.ToString(provider)}, Width={Width.ToString(provider)}, Height={Height.ToString(provider)}}}";

        public readonly string ToString(string format, IFormatProvider provider)
            => $"{{X={X.ToString(format, provider)}, Y={Y.ToString(format, provider)}, Width={Width.ToString(format, provider)}, Height={Height.ToString(format, provider)}}}";

        #endregion printing / string stuff

        #region IEnumerable<IntVector2> members

        /// <summary>
        /// Non-generic enumeration forwards to the typed iterator below.
        /// </summary>
        readonly IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Yields cells in row-major order, top row first and left to right within each row, using
        /// the half-open bounds. A regular rectangle therefore yields Area cells, and one with zero
        /// or negative Width or Height yields none. Because this is an iterator on a struct, it
        /// works from a copy of the rectangle taken at the call, so later changes to the original
        /// do not affect an enumeration in progress.
        /// </summary>
        public readonly IEnumerator<IntVector2> GetEnumerator()
        {
            for (int y = Top; y < Bottom; ++y)
                for (int x = Left; x < Right; ++x)
                    yield return new IntVector2(x, y);
        }

        /// <summary>
        /// Yields the ring of cells just outside the rectangle. First, for each column, it yields
        /// the cell above the top row and the cell at Bottom; then, for each row, the cell left of
        /// Left and the cell at Right; corners come last and only when requested. A 2 by 1
        /// rectangle at the origin yields (0,-1), (0,1), (1,-1), (1,1), (-1,0), (2,0), and corners
        /// add (-1,-1), (2,-1), (-1,1), (2,1). The count is 2 * Width + 2 * Height, plus 4 with
        /// corners.
        /// </summary>
        public readonly IEnumerable<IntVector2> GetAdjacentCells(bool includeCorners)
        {
            for (int x = Left; x < Right; ++x)
            {
                yield return new IntVector2(x, Top - 1);
                yield return new IntVector2(x, Bottom);
            }
            for (int y = Top; y < Bottom; ++y)
            {
                yield return new IntVector2(Left - 1, y);
                yield return new IntVector2(Right, y);
            }

            if (includeCorners)
            {
                yield return new IntVector2(Left - 1, Top - 1);
                yield return new IntVector2(Right, Top - 1);
                yield return new IntVector2(Left - 1, Bottom);
                yield return new IntVector2(Right, Bottom);
            }
        }

        /// <summary>
        /// Yields the cells on the inner edge: the full top and bottom rows, then the left and
        /// right columns without their first and last rows, so corners are not repeated. A 3 by 3
        /// rectangle yields 6 row cells and 2 column cells, 8 in all. When Height is 1, the top and
        /// bottom rows are the same row, so each of its cells is yielded twice; a Width of 1 does
        /// the same for the column cells.
        /// </summary>
        public readonly IEnumerable<IntVector2> GetBorderCells()
        {
            // Without this check, a zero-width rectangle with positive Height would still yield
            // column cells at Left and Left - 1.
            if (Width != 0 && Height != 0)
            {
                for (int x = Left; x < Right; ++x)
                {
                    yield return new IntVector2(x, Top);
                    yield return new IntVector2(x, Bottom - 1);
                }
                for (int y = Top + 1; y < Bottom - 1; ++y)
                {
                    yield return new IntVector2(Left, y);
                    yield return new IntVector2(Right - 1, y);
                }
            }
        }

        #endregion IEnumerable<IntVector2> members

        #region Serialization

        /// <summary>
        /// Writes into whatever shape the target node already has, so existing ObjectText keeps its
        /// layout. A list gets the four values at positions 0 to 3. A group gets the XYWH, LTRB or
        /// Location/Size keys, in that order of preference, when every key of a set is present. Any
        /// other node goes to the reflective writer.
        /// </summary>
        readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker, MemberInfo member)
        {
            if (node is OTListNode)
            {
                s.WriteToPath(node, "0", X, WriteFlags.None, null, member);
                s.WriteToPath(node, "1", Y, WriteFlags.None, null, member);
                s.WriteToPath(node, "2", Width, WriteFlags.None, null, member);
                s.WriteToPath(node, "3", Height, WriteFlags.None, null, member);
            }
            else if (node is OTGroupNode otGroup)
            {
                if (otGroup.Contains("X") && otGroup.Contains("Y") && otGroup.Contains("Width") && otGroup.Contains("Height"))
                {
                    s.Write(otGroup["X"], X, WriteFlags.None, null, member);
                    s.Write(otGroup["Y"], Y, WriteFlags.None, null, member);
                    s.Write(otGroup["Width"], Width, WriteFlags.None, null, member);
                    s.Write(otGroup["Height"], Height, WriteFlags.None, null, member);
                }
                else if (otGroup.Contains("Left") && otGroup.Contains("Right") && otGroup.Contains("Top") && otGroup.Contains("Bottom"))
                {
                    // This branch writes Left, Right, Top, Bottom, which is the same order in
                    // which ReadContentFrom assigns them.
                    s.Write(otGroup["Left"], Left, WriteFlags.None, null, member);
                    s.Write(otGroup["Right"], Right, WriteFlags.None, null, member);
                    s.Write(otGroup["Top"], Top, WriteFlags.None, null, member);
                    s.Write(otGroup["Bottom"], Bottom, WriteFlags.None, null, member);
                }
                else if (otGroup.Contains("Location") && otGroup.Contains("Size"))
                {
                    s.Write(otGroup["Location"], Location, WriteFlags.None, null, member);
                    s.Write(otGroup["Size"], Size, WriteFlags.None, null, member);
                }
                else s.ReflectiveWrite(otGroup, this, null, member);
            }
            else s.ReflectiveWrite(node, this, null, member);
        }

        /// <summary>
        /// Writes four 32-bit ints in X, Y, Width, Height order; the binary ReadContentFrom reads
        /// them back in the same order, so the two must change together.
        /// </summary>
        readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker, MemberInfo member)
        {
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Width);
            writer.Write(Height);
        }

        /// <summary>
        /// Writes the same four values in the same order through the node's data writer, which the
        /// using declaration disposes at the end of the method.
        /// </summary>
        readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker, MemberInfo member)
        {
            using var dw = node.GetDataWriter();
            dw.Write(X);
            dw.Write(Y);
            dw.Write(Width);
            dw.Write(Height);
        }

        /// <summary>
        /// Accepts the layouts the writer produces. A group is tried as XYWH, then LTRB, then
        /// Location/Size, and a list is read by position. Any other node, or a group without a
        /// complete key set, throws DeserializeException naming the node's path.
        /// </summary>
        void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker, MemberInfo member)
        {
            if (source is OTGroupNode otGroup)
            {
                if (otGroup.Contains("X") && otGroup.Contains("Y") && otGroup.Contains("Width") && otGroup.Contains("Height"))
                {
                    X = s.Read<int>(otGroup["X"], ReadFlags.None, null, member);
                    Y = s.Read<int>(otGroup["Y"], ReadFlags.None, null, member);
                    Width = s.Read<int>(otGroup["Width"], ReadFlags.None, null, member);
                    Height = s.Read<int>(otGroup["Height"], ReadFlags.None, null, member);
                }
                else if (otGroup.Contains("Left") && otGroup.Contains("Right") && otGroup.Contains("Top") && otGroup.Contains("Bottom"))
                {
                    // The fields are zeroed because the Left and Top setters read the current
                    // Right and Bottom. Starting from a known value and assigning Left before
                    // Right and Top before Bottom makes the result exact: reading Left=10 and
                    // Right=25 gives Width = 0 - 10 = -10 and X = 10, then Width = 25 - 10 = 15.
                    X = 0;
                    Y = 0;
                    Width = 0;
                    Height = 0;
                    Left = s.Read<int>(otGroup["Left"], ReadFlags.None, null, member);
                    Right = s.Read<int>(otGroup["Right"], ReadFlags.None, null, member);
                    Top = s.Read<int>(otGroup["Top"], ReadFlags.None, null, member);
                    Bottom = s.Read<int>(otGroup["Bottom"], ReadFlags.None, null, member);
                }
                else if (otGroup.Contains("Location") && otGroup.Contains("Size"))
                {
                    X = 0;
                    Y = 0;
                    Width = 0;
                    Height = 0;
                    Location = s.Read<IntVector2>(otGroup["Location"], ReadFlags.None, null, member);
                    Size = s.Read<IntVector2>(otGroup["Size"], ReadFlags.None, null, member);
                }
                else throw new DeserializeException($@"Unable to deserialize an IntRect from ObjectText node at path ""{source.PathWithFile}"".");
            }
            else if (source is OTListNode otList)
            {
                // Indexes 0 to 3 hold X, Y, Width and Height, matching the list branch of the
                // writer.
                X = s.Read<int>(otList[0], ReadFlags.None, null, member);
                Y = s.Read<int>(otList[1], ReadFlags.None, null, member);
                Width = s.Read<int>(otList[2], ReadFlags.None, null, member);
                Height = s.Read<int>(otList[3], ReadFlags.None, null, member);
            }
            else throw new DeserializeException($@"Unable to deserialize an IntRect from ObjectText node at path ""{source.PathWithFile}"".");
        }

        /// <summary>
        /// Must mirror the binary writer's order; the fields are assigned straight from the stream
        /// with no checks on sign.
        /// </summary>
        void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker, MemberInfo member)
        {
            X = source.ReadInt32();
            Y = source.ReadInt32();
            Width = source.ReadInt32();
            Height = source.ReadInt32();
        }

        /// <summary>
        /// Reads back the four ints the ObjectBits writer stored, in the same order.
        /// </summary>
        void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker, MemberInfo member)
        {
            using var dr = source.GetDataReader();
            X = dr.ReadInt32();
            Y = dr.ReadInt32();
            Width = dr.ReadInt32();
            Height = dr.ReadInt32();
        }

        #endregion Serialization

        #region Static Functions

        /// <summary>
        /// Offsets the point by half the size, rounded toward zero by integer division. The point
        /// (10,10) with size (5,3) gives (8,9,5,3), whose IntCenter is (10,10) again.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntRect CenteredOn(in IntVector2 point, in IntVector2 size)
        {
            return new IntRect(point.X - (size.X / 2), point.Y - (size.Y / 2), size.X, size.Y);
        }

        /// <summary>
        /// Width and Height are right - left and bottom - top, so edges passed in reverse order
        /// give negative sizes rather than being swapped.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntRect FromEdges(int left, int top, int right, int bottom)
        => new(left, top, right - left, bottom - top);

        /// <summary>
        /// Returns new Rectangle that contains both given points.
        /// </summary>
        public static IntRect BoundPoints(in IntVector2 p1, in IntVector2 p2)
        {
            // The maximum coordinates become Right and Bottom, which the half-open Contains
            // excludes. The points (0,0) and (3,2) give (0,0,3,2), and Contains((3,2)) on that
            // result is false. Identical points give zero width and height.
            int minx = Mathx.Min(p1.X, p2.X);
            int maxx = Mathx.Max(p1.X, p2.X);
            int miny = Mathx.Min(p1.Y, p2.Y);
            int maxy = Mathx.Max(p1.Y, p2.Y);

            return FromEdges(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Returns new Rectangle that contains all given points.
        /// </summary>
        public static IntRect BoundPoints(in IntVector2 p1, in IntVector2 p2, in IntVector2 p3)
        {
            int minx = Mathx.Min(Mathx.Min(p1.X, p2.X), p3.X);
            int maxx = Mathx.Max(Mathx.Max(p1.X, p2.X), p3.X);
            int miny = Mathx.Min(Mathx.Min(p1.Y, p2.Y), p3.Y);
            int maxy = Mathx.Max(Mathx.Max(p1.Y, p2.Y), p3.Y);

            return FromEdges(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Returns new Rectangle that contains all given points.
        /// </summary>
        public static IntRect BoundPoints(in IntVector2 p1, in IntVector2 p2, in IntVector2 p3, in IntVector2 p4)
        {
            int minx = Mathx.Min(Mathx.Min(p1.X, p2.X), Mathx.Min(p3.X, p4.X));
            int maxx = Mathx.Max(Mathx.Max(p1.X, p2.X), Mathx.Max(p3.X, p4.X));
            int miny = Mathx.Min(Mathx.Min(p1.Y, p2.Y), Mathx.Min(p3.Y, p4.Y));
            int maxy = Mathx.Max(Mathx.Max(p1.Y, p2.Y), Mathx.Max(p3.Y, p4.Y));

            return FromEdges(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Returns new Rectangle that contains all given points.
        /// </summary>
        public static IntRect BoundPoints(in IntVector2 p1, in IntVector2 p2, in IntVector2 p3, in IntVector2 p4, params IntVector2[] points)
        {
            // The params array is checked because a caller can pass null for it explicitly; an
            // empty array leaves the bounds of the four fixed points.
            if (points is null)
                throw new ArgumentNullException(nameof(points));

            int minx = Mathx.Min(Mathx.Min(p1.X, p2.X), Mathx.Min(p3.X, p4.X));
            int maxx = Mathx.Max(Mathx.Max(p1.X, p2.X), Mathx.Max(p3.X, p4.X));
            int miny = Mathx.Min(Mathx.Min(p1.Y, p2.Y), Mathx.Min(p3.Y, p4.Y));
            int maxy = Mathx.Max(Mathx.Max(p1.Y, p2.Y), Mathx.Max(p3.Y, p4.Y));

            for (int i = 0; i < points.Length; ++i)
            {
                minx = Mathx.Min(points[i].X, minx);
                maxx = Mathx.Max(points[i].X, maxx);
                miny = Mathx.Min(points[i].Y, miny);
                maxy = Mathx.Max(points[i].Y, maxy);
            }

            return FromEdges(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Returns new Rectangle that contains all given points.
        /// </summary>
        public static IntRect BoundPoints(IEnumerable<IntVector2> points)
        {
            if (points is null)
                throw new ArgumentNullException(nameof(points));

            // The seeds start at the opposite extremes so the first point replaces them. With an
            // empty sequence they are never replaced and are passed to FromEdges as they are.
            int minx = Int32.MaxValue, maxx = Int32.MinValue, miny = Int32.MaxValue, maxy = Int32.MinValue;

            foreach (var p in points)
            {
                minx = Mathx.Min(p.X, minx);
                maxx = Mathx.Max(p.X, maxx);
                miny = Mathx.Min(p.Y, miny);
                maxy = Mathx.Max(p.Y, maxy);
            }

            return FromEdges(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Returns minimum region of space containing two rectangles.
        /// </summary>
        /// <returns>Bounding rectangle.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntRect BoundRects(in IntRect r1, in IntRect r2)
            => FromEdges(Mathx.Min(r1.Left, r2.Left), Mathx.Min(r1.Top, r2.Top),
                Mathx.Max(r1.Right, r2.Right), Mathx.Max(r1.Bottom, r2.Bottom));

        /// <summary>
        /// Returns minimum region of space containing two rectangles and any other rectangles.
        /// </summary>
        /// <returns>Bounding rectangle.</returns>
        public static IntRect? BoundRects(in IntRect r1, in IntRect r2, params IntRect[] rects)
        {
            // Bounds the two fixed rectangles and the params array separately, then bounds the two
            // results. The array goes to the enumerable overload, so a null array throws
            // ArgumentNullException there.
            IntRect br = BoundRects(in r1, in r2);
            IntRect br2 = BoundRects(rects);
            return BoundRects(in br, in br2);
        }

        /// <summary>
        /// Returns minimum region of space containing all given rectangles.
        /// </summary>
        /// <returns>Bounding rectangle.</returns>
        public static IntRect BoundRects(IEnumerable<IntRect> rects)
        {
            if (rects is null)
                throw new ArgumentNullException(nameof(rects));

            // Same seeding as the point version, but each rectangle adds its Left and Top to the
            // minimums and its Right and Bottom to the maximums, so the result's far edges match
            // the farthest input edges.
            int minx = Int32.MaxValue, maxx = Int32.MinValue, miny = Int32.MaxValue, maxy = Int32.MinValue;
            foreach (var rect in rects)
            {
                minx = Mathx.Min(rect.Left, minx);
                maxx = Mathx.Max(rect.Right, maxx);
                miny = Mathx.Min(rect.Top, miny);
                maxy = Mathx.Max(rect.Bottom, maxy);
            }

            return FromEdges(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Returns minimum region of space containing both given rectangle and point.
        /// </summary>
        /// <returns>Bounding rectangle.</returns>
        public static IntRect BoundRectAndPoint(IntRect rect, IntVector2 point)
            => FromEdges(Mathx.Min(rect.Left, point.X), Mathx.Min(rect.Top, point.Y),
                Mathx.Max(rect.Right, point.X), Mathx.Max(rect.Bottom, point.Y));

        /// <summary>
        /// Compares field by field and gives the same answer as Equals(in IntRect); both operands
        /// are passed by reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(in IntRect a, in IntRect b)
            => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;

        /// <summary>
        /// Exact negation of ==: true as soon as any one field differs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(in IntRect a, in IntRect b)
            => a.X != b.X || a.Y != b.Y || a.Width != b.Width || a.Height != b.Height;

        #endregion Static Functions

        #region conversions

        /// <summary>
        /// Copies field for field into System.Drawing.Rectangle; both types use X, Y, Width,
        /// Height, so no edge conversion is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator Rectangle(in IntRect r)
            => new(r.X, r.Y, r.Width, r.Height);

        /// <summary>
        /// Each int widens to float, so values above 2^24 in magnitude may not be represented
        /// exactly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator RectangleF(in IntRect r)
            => new(r.X, r.Y, r.Width, r.Height);

        /// <summary>
        /// Copies the four fields unchanged, including negative sizes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator IntRect(in Rectangle r)
            => new IntRect() { X = r.X, Y = r.Y, Width = r.Width, Height = r.Height };

        /// <summary>
        /// Explicit because fractions are lost: Rectangle.Truncate truncates X, Y, Width and Height
        /// toward zero separately, then the implicit Rectangle conversion above copies the result.
        /// For (1.7, -1.7, 2.9, 3.2) the result is (1, -1, 2, 3).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator IntRect(in RectangleF r)
        {
            return Rectangle.Truncate(r);
        }

        /// <summary>
        /// Always requests inline placement in the editor.
        /// </summary>
        readonly EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) => EditorFormFactor.Inline;

        /// <summary>
        /// Draws the rectangle's editor and applies edits to this instance. A bool GUI variable
        /// keyed by curPath plus ".useLtrb" chooses between editing X, Y, Width and Height directly
        /// and editing the four edges; a context menu on the layout switches it.
        /// </summary>
        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            var useLtrb = gui.GetVariable<bool>(curPath + ".useLtrb");

            ContextMenuRef cm;
            using (gui.ContextMenu(out cm))
            {
                // The current mode is captured once, so both radio items are drawn against the
                // mode at the start of this pass even if the first item changes it.
                bool _ltrb = useLtrb;
                if (gui.MenuToggleItem(Gui.ToggleButton.Style.Radio, "XYWH", !_ltrb))
                {
                    if (_ltrb)
                        useLtrb.Value = false;
                }
                if (gui.MenuToggleItem(Gui.ToggleButton.Style.Radio, "LTRB", _ltrb))
                {
                    if (!_ltrb)
                        useLtrb.Value = true;
                }
            }

            // The outer region stacks two rows, and each row is split into two half-width columns
            // holding a 24-wide label docked left of an int field.
            using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, EditorHelpers.ReadOnly(flags), cm, EditorHelpers.ContextMenuTooltip))
            {
                if (useLtrb)
                {
                    using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("L:", QuickWidgetModifiers.Dock(Gui.DockMode.Left), QuickWidgetModifiers.Width(24));
                            // Edges go through the property setters: editing L keeps Right fixed
                            // and changes Width, and editing R keeps Left fixed. Because L and T
                            // are applied before R and B, a single pass with all four changes
                            // still ends on the edited edges.
                            Left = gui.Int32EditField(Left);
                        }
                        using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("T:", QuickWidgetModifiers.Dock(Gui.DockMode.Left), QuickWidgetModifiers.Width(24));
                            Top = gui.Int32EditField(Top);
                        }
                    }
                    using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("R:", QuickWidgetModifiers.Dock(Gui.DockMode.Left), QuickWidgetModifiers.Width(24));
                            Right = gui.Int32EditField(Right);
                        }
                        using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("B:", QuickWidgetModifiers.Dock(Gui.DockMode.Left), QuickWidgetModifiers.Width(24));
                            Bottom = gui.Int32EditField(Bottom);
                        }
                    }
                } else
                {
                    using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("X:", QuickWidgetModifiers.Dock(Gui.DockMode.Left), QuickWidgetModifiers.Width(24));
                            // The XYWH branch edits the fields directly by reference, so changing
                            // X or Y moves the whole rectangle and changing W or H moves only
                            // Right or Bottom.
                            gui.Int32EditField(ref X);
                        }
                        using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("Y:", QuickWidgetModifiers.Dock(Gui.DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.Int32EditField(ref Y);
                        }
                    }
                    using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("W:", QuickWidgetModifiers.Dock(Gui.DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.Int32EditField(ref Width);
                        }
                        using (gui.LayoutRegion(Gui.LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("H:", QuickWidgetModifiers.Dock(Gui.DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.Int32EditField(ref Height);
                        }
                    }
                }
            }

            // Returns the edited value boxed as an object.
            return this;
        }

        #endregion conversions
    }
}
