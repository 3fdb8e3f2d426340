/*
 * A mutable axis-aligned float rectangle, stored as a top-left corner plus a width and height,
 * with Top at the smaller Y so that Bottom is Y + Height. Edge properties such as Left and Bottom
 * are derived from the four fields, and their setters move one edge while the opposite edge stays
 * where it was. Static helpers build rectangles from edges, centers, point sets and rectangle
 * sets. Instance queries for containment, intersection and distance take a specialised path for
 * each known shape and pass generic shape arguments to GeometryHelpers; segment, ray and line
 * clipping all go through the private outcode helpers. The struct also reads and writes itself for
 * three serializers and draws an inline editor in either X/Y/W/H or L/T/R/B form.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Gui;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;
[ReflectiveSerialization(Explicit = true)]
[PortableHashing.ReflectivePortableHashing(Explicit = true)]
public partial struct Rect : IBounded2DShape, System.IEquatable<Rect>, System.IEquatable<RotRect>, System.IComparable, System.IComparable<Rect>, IEditable, System.IFormattable,
	Serialization.ObjectText.IObjectTextSerializable, Serialization.Binary.IBinarySerializable, Serialization.ObjectBits.IObjectBitsSerializable,
	Serialization.ObjectText.IObjectTextContentDeserializable, Serialization.Binary.IBinaryContentDeserializable, Serialization.ObjectBits.IObjectBitsContentDeserializable {
	/// <summary>
	/// Every field is zero, giving an empty rectangle at the origin.
	/// </summary>
	public static readonly Rect Zero = new Rect(0f, 0f, 0f, 0f);

	#region Public Enums

	/// <summary>
	/// Region bits for the Cohen–Sutherland clipping below, with one bit for each side a point lies
	/// beyond. Ray1 and Ray2 sit above the four side bits. When a ray or line end is tagged with
	/// them, Mathx.Max over two codes always picks that unbounded end before any plain code, and
	/// its code stays nonzero until it is replaced by a clipped point. Neither outcode helper sets
	/// Left together with Right, or Top together with Bottom.
	/// </summary>
	[Flags]
	private enum Outcode : int {
		Left = 1, Right = 2, Top = 4, Bottom = 8, Ray1 = 16, Ray2 = 32
	}

	#endregion

	#region Public Fields

	/// <summary>
	/// Left edge; together with Y it forms the top-left corner. No constructor or setter rejects a
	/// negative Width or Height. Regularize turns such a rectangle into the one covering the same
	/// span with a non-negative size.
	/// </summary>
	[Serialize(InheritMember = true)]
	[PortableHashing.PortableHash]
	public float X;

	[Serialize(InheritMember = true)]
	[PortableHashing.PortableHash]
	public float Y;

	[Serialize(InheritMember = true)]
	[PortableHashing.PortableHash]
	public float Width;

	[Serialize(InheritMember = true)]
	[PortableHashing.PortableHash]
	public float Height;
	#endregion
	#region Public Properties

	/// <summary>
	/// The setter moves the left edge while Right stays fixed. Width must be computed from the old
	/// Right before X changes, because Right is read from X. For example, X=2 and Width=6 (Right
	/// 8), then setting Left to 5, gives Width 3 and X 5. A value past Right yields a negative
	/// Width.
	/// </summary>
	public float Left {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return this.X; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set {
			Width = this.Right - value;
			this.X = value;
		}
	}

	/// <summary>
	/// The setter changes only Width, so X stays put; for example, X=2 with Right set to 10 makes
	/// Width 8.
	/// </summary>
	public float Right {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return X + Width; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set { this.Width = value - this.X; }
	}

	/// <summary>
	/// Same scheme as Left on the vertical axis: Height is recomputed from the old Bottom before Y
	/// moves, so the bottom edge stays where it was.
	/// </summary>
	public float Top {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return this.Y; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set {
			Height = this.Bottom - value;
			this.Y = value;
		}
	}

	/// <summary>
	/// The setter adjusts only Height; Y is unchanged.
	/// </summary>
	public float Bottom {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return this.Y + this.Height; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set { this.Height = value - this.Y; }
	}

	/// <summary>
	/// Setting the top-left corner moves the rectangle without resizing it.
	/// </summary>
	public Vector2 Location {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return new Vector2(X, Y); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set { this.X = value.X; this.Y = value.Y; }
	}

	/// <summary>
	/// Setting the size keeps the top-left corner fixed.
	/// </summary>
	public Vector2 Size {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return new Vector2(Width, Height); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set { this.Width = value.X; this.Height = value.Y; }
	}

	/// <summary>
	/// The setter must assign X first, because the Right setter derives Width from the current X.
	/// For example, Min 3 and Max 7 give X 3 and Width 4; reversing the two steps would measure
	/// Width from the stale X.
	/// </summary>
	public Range<float> XRange {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return new Range<float>(Left, Right); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set { this.X = value.Min; this.Right = value.Max; }
	}

	/// <summary>
	/// Same ordering as XRange: Y is set before Bottom, so Height becomes Max minus Min.
	/// </summary>
	public Range<float> YRange {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return new Range<float>(Top, Bottom); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set { this.Y = value.Min; this.Bottom = value.Max; }
	}

	/// <summary>
	/// The setter shifts X and Y so the midpoint lands on the value while the size is kept. For
	/// example, Width 4 and Height 2 with center (5,5) give X 3 and Y 4.
	/// </summary>
	public Vector2 Center {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		readonly get { return new Vector2(X + Width / 2, Y + Height / 2); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set { X = value.X - Width / 2; Y = value.Y - Height / 2; }
	}

	/// <summary>
	/// Area and Perimeter use the signed Width and Height, so a negative Width gives a negative
	/// Area.
	/// </summary>
	public readonly float Area { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return Width * Height; } }
	public readonly float Perimeter { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return Width * 2 + Height * 2; } }

	/// <summary>
	/// A zero width or height still counts as positive, because both tests are &gt;= 0.
	/// </summary>
	public readonly bool IsPositive { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return Width >= 0 && Height >= 0; } }

	/// <summary>
	/// Corners come from the derived edges. TopLeftCorner is always (X, Y), so with a negative
	/// Width it lies to the right of TopRightCorner.
	/// </summary>
	public readonly Vector2 TopLeftCorner { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return new Vector2(Left, Top); } }
	public readonly Vector2 TopRightCorner { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return new Vector2(Right, Top); } }
	public readonly Vector2 BottomLeftCorner { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return new Vector2(Left, Bottom); } }
	public readonly Vector2 BottomRightCorner { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return new Vector2(Right, Bottom); } }

	/// <summary>
	/// The edge segments run around the rectangle in a fixed direction: TopEdge left to right,
	/// RightEdge top to bottom, BottomEdge right to left and LeftEdge bottom to top. Callers that
	/// depend on segment direction see this order.
	/// </summary>
	public readonly Segment TopEdge { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { Vector2 p1 = TopLeftCorner; Vector2 p2 = TopRightCorner; return new Segment(in p1, in p2); } }
	public readonly Segment LeftEdge { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { Vector2 p1 = BottomLeftCorner; Vector2 p2 = TopLeftCorner; return new Segment(in p1, in p2); } }
	public readonly Segment RightEdge { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { Vector2 p1 = TopRightCorner; Vector2 p2 = BottomRightCorner; return new Segment(in p1, in p2); } }
	public readonly Segment BottomEdge { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { Vector2 p1 = BottomRightCorner; Vector2 p2 = BottomLeftCorner; return new Segment(in p1, in p2); } }

	/// <summary>
	/// The radius is the distance from the center to the top-left corner, which is half the
	/// diagonal, so every corner lies on the circle. For example, (0,0,6,8) gives center (3,4) and
	/// radius 5.
	/// </summary>
	public readonly Circle BoundingCircle { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { Vector2 c = Center; Vector2 tl = TopLeftCorner; return new Circle(c, c.DistanceTo(tl)); } }
	/// <summary>
	/// A Rect is its own bounding rectangle.
	/// </summary>
	readonly Rect IBounded2D.BoundingRect { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return this; } }

	#endregion

	#region Constructors
	/// <summary>
	/// Stores the values as given, with no check for negative or non-finite sizes.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Rect(float x, float y, float width, float height) {
		this.X = x;
		this.Y = y;
		this.Width = width;
		this.Height = height;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Rect(in Vector2 loc, in Vector2 size) {
		this.X = loc.X;
		this.Y = loc.Y;
		this.Width = size.X;
		this.Height = size.Y;
	}

	#endregion

	#region Static Methods

	/// <summary>
	/// Offsets the corner by half the size; for example, point (5,5) and size (4,2) give (3,4,4,2).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Rect CenteredOn(in Vector2 point, in Vector2 size) {
		return new Rect(point.X - size.X / 2, point.Y - size.Y / 2, size.X, size.Y);
	}
	/// <summary>
	/// Width is right - left and Height is bottom - top, so swapped edges produce negative sizes
	/// rather than an error.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Rect FromEdges(float left, float top, float right, float bottom) {
		return new Rect(left, top, right - left, bottom - top);
	}
	/// <summary>
	///		Create a <see cref="Rect"/> which bounds two points.
	/// </summary>
	/// <param name="p1">The first point.</param>
	/// <param name="p2">The second point.</param>
	/// <returns>The rectangle.</returns>
	public static Rect BoundPoints(in Vector2 p1, in Vector2 p2) {
		// Taking the min and max on each axis orders the edges, so the result has a non-negative
		// size whichever point comes first.
		float left = Mathx.Min(p1.X, p2.X);
		float right = Mathx.Max(p1.X, p2.X);
		float top = Mathx.Min(p1.Y, p2.Y);
		float bottom = Mathx.Max(p1.Y, p2.Y);
		return FromEdges(left, top, right, bottom);
	}
	/// <summary>
	///		Create a <see cref="Rect"/> which bounds 3 points.
	/// </summary>
	/// <param name="p1">The first point.</param>
	/// <param name="p2">The second point.</param>
	/// <param name="p3">The third point.</param>
	/// <returns>The rectangle.</returns>
	public static Rect BoundPoints(in Vector2 p1, in Vector2 p2, in Vector2 p3) {
		// Nested Min and Max calls extend the two-point case to three points with the same
		// ordering.
		float left = Mathx.Min(Mathx.Min(p1.X, p2.X), p3.X);
		float right = Mathx.Max(Mathx.Max(p1.X, p2.X), p3.X);
		float top = Mathx.Min(Mathx.Min(p1.Y, p2.Y), p3.Y);
		float bottom = Mathx.Max(Mathx.Max(p1.Y, p2.Y), p3.Y);
		return FromEdges(left, top, right, bottom);
	}
	/// <summary>
	///		Create a <see cref="Rect"/> which bounds 4 points.
	/// </summary>
	/// <param name="p1">The first point.</param>
	/// <param name="p2">The second point.</param>
	/// <param name="p3">The third point.</param>
	/// <param name="p4">The fourth point.</param>
	/// <returns>The rectangle.</returns>
	public static Rect BoundPoints(in Vector2 p1, in Vector2 p2, in Vector2 p3, in Vector2 p4) {
		// Pairs are reduced first and then combined, so each edge needs three comparisons.
		float left = Mathx.Min(Mathx.Min(p1.X, p2.X), Mathx.Min(p3.X, p4.X));
		float right = Mathx.Max(Mathx.Max(p1.X, p2.X), Mathx.Max(p3.X, p4.X));
		float top = Mathx.Min(Mathx.Min(p1.Y, p2.Y), Mathx.Min(p3.Y, p4.Y));
		float bottom = Mathx.Max(Mathx.Max(p1.Y, p2.Y), Mathx.Max(p3.Y, p4.Y));
		return FromEdges(left, top, right, bottom);
	}
	/// <summary>
	///		Create a <see cref="Rect"/> which bounds many points.
	/// </summary>
	/// <param name="p1">The first point.</param>
	/// <param name="p2">The second point.</param>
	/// <param name="p3">The third point.</param>
	/// <param name="p4">The fourth point.</param>
	/// <param name="points">Any other points.</param>
	/// <returns>The rectangle.</returns>
	public static Rect BoundPoints(in Vector2 p1, in Vector2 p2, in Vector2 p3, in Vector2 p4, params Vector2[] points) {
		// A null array throws. An empty array leaves the bounds of the first four points
		// unchanged: the enumerable overload then returns Left at float.MaxValue and Right at
		// negative infinity, and the merge in BoundRects discards both.
		if(points == null) { throw new ArgumentNullException(nameof(points)); }
		Rect fp = BoundPoints(p1, p2, p3, p4);
		Rect pp = BoundPoints((IEnumerable<Vector2>)points);
		return BoundRects(in fp, in pp);
	}
	/// <summary>
	///		Create a <see cref="Rect"/> which bounds many points.
	/// </summary>
	/// <param name="points">The points to bound.</param>
	/// <returns>The rectangle.</returns>
	public static Rect BoundPoints(IEnumerable<Vector2> points) {
		if(points == null) { throw new ArgumentNullException(nameof(points)); }
		// The accumulators start at the extreme float values so the first point replaces them.
		// With no points the loop never runs, and the result has X and Y at float.MaxValue with
		// Width and Height of negative infinity, because float.MinValue - float.MaxValue
		// overflows.
		float left = float.MaxValue, right = float.MinValue, top = float.MaxValue, bottom = float.MinValue;
		foreach(var p in points) {
			left = Mathx.Min(p.X, left);
			right = Mathx.Max(p.X, right);
			top = Mathx.Min(p.Y, top);
			bottom = Mathx.Max(p.Y, bottom);
		}
		return FromEdges(left, top, right, bottom);
	}
	/// <summary>
	///		Create a <see cref="Rect"/> which bounds two other <see cref="Rect"/>s.
	/// </summary>
	/// <param name="r1">The first rect.</param>
	/// <param name="r2">The second rect.</param>
	/// <returns>The rectangle.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Rect BoundRects(in Rect r1, in Rect r2) {
		// Edges are read through the derived properties; when both inputs have a non-negative
		// size, the result does too.
		return FromEdges(Mathx.Min(r1.Left, r2.Left), Mathx.Min(r1.Top, r2.Top), Mathx.Max(r1.Right, r2.Right), Mathx.Max(r1.Bottom, r2.Bottom));
	}
	/// <summary>
	///		Create a <see cref="Rect"/> which bounds many other <see cref="Rect"/>s.
	/// </summary>
	/// <param name="r1">The first rect.</param>
	/// <param name="r2">The second rect.</param>
	/// <param name="rects">Any other rects.</param>
	/// <returns>The rectangle.</returns>
	public static Rect BoundRects(in Rect r1, in Rect r2, params Rect[] rects) {
		// A null rects argument makes the enumerable overload throw ArgumentNullException. An
		// empty array does not change the two-rectangle bound, for the same sentinel reason as in
		// BoundPoints.
		Rect fr = BoundRects(r1, r2);
		Rect rr = BoundRects((IEnumerable<Rect>)rects);
		return BoundRects(in fr, in rr);
	}
	/// <summary>
	///		Create a <see cref="Rect"/> which bounds many other <see cref="Rect"/>s.
	/// </summary>
	/// <param name="rects">The rects to bound.</param>
	/// <returns>The rectangle.</returns>
	public static Rect BoundRects(IEnumerable<Rect> rects) {
		if(rects == null) { throw new ArgumentNullException(nameof(rects)); }
		// Starts from the same sentinels as BoundPoints, so an empty sequence gives the same
		// overflowing result.
		float left = float.MaxValue, right = float.MinValue, top = float.MaxValue, bottom = float.MinValue;
		foreach(var r in rects) {
			left = Mathx.Min(r.Left, left);
			right = Mathx.Max(r.Right, right);
			top = Mathx.Min(r.Top, top);
			bottom = Mathx.Max(r.Bottom, bottom);
		}
		return FromEdges(left, top, right, bottom);
	}
	/// <summary>
	///		Create a new <see cref="Rect"/> which bounds another <see cref="Rect"/>
	///		and a <see cref="Vector2"/>.
	/// </summary>
	/// <param name="rect">The rectangle.</param>
	/// <param name="point">The point.</param>
	/// <returns>The new rectangle.</returns>
	public static Rect BoundRectAndPoint(Rect rect, Vector2 point) {
		// Each edge grows only as far as the point requires. For example, (0,0,10,10) with point
		// (15,-5) gives edges 0, -5, 15, 10, which is (0,-5,15,15).
		return FromEdges(Mathx.Min(rect.Left, point.X), Mathx.Min(rect.Top, point.Y), Mathx.Max(rect.Right, point.X), Mathx.Max(rect.Bottom, point.Y));
	}
	/// <summary>
	///		Linearly interpolate between two rectangles.
	/// </summary>
	/// <param name="from">The first rectangle.</param>
	/// <param name="to">The second shape.</param>
	/// <param name="t">The 'time'.</param>
	/// <returns>The interpolated rectangle.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Rect Lerp(in Rect from, in Rect to, float t) {
		// Make sure t is [0, 1]
		t = Mathx.Min(Mathx.Max(t, 0), 1);
		// Lerp
		return new Rect(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t, from.Width + (to.Width - from.Width) * t, from.Height + (to.Height - from.Height) * t);
	}
	/// <summary>
	///		Ease into another rectangle.
	/// </summary>
	/// <param name="from">The first rectangle.</param>
	/// <param name="to">The second rectangle.</param>
	/// <param name="t">The 'time'.</param>
	/// <returns>The interpolated rectangle.</returns>
	public static Rect EaseIn(in Rect from, in Rect to, float t) {
		// Each of the four components is eased on its own through Mathx.EaseIn, so position and
		// size follow the same curve. Unlike Lerp, this method passes t through without clamping
		// it.
		return new Rect(
			Mathx.EaseIn(from.X, to.X, t),
			Mathx.EaseIn(from.Y, to.Y, t),
			Mathx.EaseIn(from.Width, to.Width, t),
			Mathx.EaseIn(from.Height, to.Height, t));
	}
	/// <summary>
	///		Ease out of another rectangle.
	/// </summary>
	/// <param name="from">The first rectangle.</param>
	/// <param name="to">The second rectangle.</param>
	/// <param name="t">The 'time'.</param>
	/// <returns>The interpolated rectangle.</returns>
	public static Rect EaseOut(in Rect from, in Rect to, float t) {
		// Same per-component scheme as EaseIn, using Mathx.EaseOut.
		return new Rect(
			Mathx.EaseOut(from.X, to.X, t),
			Mathx.EaseOut(from.Y, to.Y, t),
			Mathx.EaseOut(from.Width, to.Width, t),
			Mathx.EaseOut(from.Height, to.Height, t));
	}
	/// <summary>
	///		Ease in and out of another rectangle.
	/// </summary>
	/// <param name="from">The first rectangle.</param>
	/// <param name="to">The second rectangle.</param>
	/// <param name="t">The 'time'.</param>
	/// <returns>The interpolated rectangle.</returns>
	public static Rect EaseInOut(in Rect from, in Rect to, float t) {
		// Same per-component scheme, using Mathx.EaseInOut.
		return new Rect(
			Mathx.EaseInOut(from.X, to.X, t),
			Mathx.EaseInOut(from.Y, to.Y, t),
			Mathx.EaseInOut(from.Width, to.Width, t),
			Mathx.EaseInOut(from.Height, to.Height, t));
	}

	#endregion

	#region Overridded Methods/Operators

	/// <summary>
	/// A boxed RotRect is equal only when its rotation is Direction.Zero and its rectangle matches.
	/// Any other object, including null, is unequal.
	/// </summary>
	public override readonly bool Equals(object obj) {
		if(obj is Rect) {
			Rect rect = (Rect)obj;
			return Equals(in rect);
		} else if(obj is RotRect) {
			RotRect rotRect = (RotRect)obj;
			return Equals(in rotRect);
		}
		return false;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Equals(in Rect r) {
		// Uses float.Equals, which treats NaN as equal to NaN. The == operator uses float ==,
		// where NaN never matches, so the two can disagree for a rectangle that holds NaN.
		return X.Equals(r.X) && Y.Equals(r.Y) && Width.Equals(r.Width) && Height.Equals(r.Height);
	}
	bool System.IEquatable<Rect>.Equals(Rect other) { return Equals(in other); }
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Equals(in RotRect rr) {
		// The rotation must be exactly Direction.Zero before the four components are compared.
		return rr.Rotation.Equals(Direction.Zero) && X.Equals(rr.X) && Y.Equals(rr.Y) && Width.Equals(rr.Width) && Height.Equals(rr.Height);
	}
	bool System.IEquatable<RotRect>.Equals(RotRect other) { return Equals(in other); }
	readonly int System.IComparable.CompareTo(object obj) {
		// This is an unboxing cast: a non-Rect argument throws InvalidCastException and null
		// throws NullReferenceException.
		Rect r = (Rect)obj;
		return CompareTo(in r);
	}
	public readonly int CompareTo(in Rect r) {
		// The order is lexicographic: X decides first, then Y, Width and Height. For example,
		// (1,9,0,0) sorts before (2,0,0,0).
		int value = this.X.CompareTo(r.X);
		if(value != 0) { return value; }
		value = this.Y.CompareTo(r.Y);
		if(value != 0) { return value; }
		value = this.Width.CompareTo(r.Width);
		if(value != 0) { return value; }
		return this.Height.CompareTo(r.Height);
	}
	int System.IComparable<Rect>.CompareTo(Rect other) { return CompareTo(in other); }

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override readonly int GetHashCode() {
		// Combines the field hashes with the 17/23 multiply-add pattern. float.GetHashCode agrees
		// with float.Equals, matching Equals(in Rect).
		int hashCode = 17;
		hashCode = hashCode * 23 + this.X.GetHashCode();
		hashCode = hashCode * 23 + this.Y.GetHashCode();
		hashCode = hashCode * 23 + this.Width.GetHashCode();
		hashCode = hashCode * 23 + this.Height.GetHashCode();
		return hashCode;
	}
	public override readonly string ToString() {
		// The doubled braces emit literal braces, for example "{X=1, Y=2, Width=3, Height=4}".
		return $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
	}
	public readonly string ToString(string format) {
		// The same format string is applied to each of the four components, so "F1" rounds all of
		// them to one decimal.
		return $"{{X={X.ToString(format)}, Y={Y.ToString(format)}, Width={Width.ToString(format)}, Height={Height.ToString(format)}}}";
	}
	public readonly string ToString(IFormatProvider provider) {
		return $"{{X={X.ToString(provider)}, Y={Y.ToString(provider)}, Width={Width.ToString(provider)}, Height={Height.ToString(provider)}}}";
	}
	public readonly string ToString(string format, IFormatProvider provider) {
		return $"{{X={X.ToString(format, provider)}, Y={Y.ToString(format, provider)}, Width={Width.ToString(format, provider)}, Height={Height.ToString(format, provider)}}}";
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator ==(in Rect a, in Rect b) {
		// Compares with float ==, so a component holding NaN makes this false even when a value is
		// compared with itself.
		return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator !=(in Rect a, in Rect b) {
		return a.X != b.X || a.Y != b.Y || a.Width != b.Width || a.Height != b.Height;
	}
	/// <summary>
	///		Convert to a <see cref="System.Drawing.Rectangle"/>.
	/// </summary>
	/// <returns>The <see cref="System.Drawing.Rectangle"/>.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator System.Drawing.Rectangle(in Rect r) {
		// Each (int) cast truncates toward zero. For example, X -1.7 becomes -1 and Width 2.9
		// becomes 2, so the integer rectangle can shift and shrink.
		return new System.Drawing.Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
	}
	/// <summary>
	///		Convert to a <see cref="System.Drawing.RectangleF"/>.
	/// </summary>
	/// <returns>The <see cref="System.Drawing.RectangleF"/>.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator System.Drawing.RectangleF(in Rect r) {
		return new System.Drawing.RectangleF(r.X, r.Y, r.Width, r.Height);
	}
	/// <summary>
	///		Convert from a <see cref="System.Drawing.Rectangle"/>.
	/// </summary>
	/// <param name="r">The <see cref="System.Drawing.Rectangle"/>.</param>
	/// <returns>The converted <see cref="Rect"/>.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Rect(in System.Drawing.Rectangle r) {
		// The integer fields widen to float, which is exact only up to 2^24 in magnitude.
		return new Rect(r.X, r.Y, r.Width, r.Height);
	}
	/// <summary>
	///		Convert from a <see cref="System.Drawing.RectangleF"/>.
	/// </summary>
	/// <param name="r">The <see cref="System.Drawing.RectangleF"/>.</param>
	/// <returns>The converted <see cref="Rect"/>.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Rect(in System.Drawing.RectangleF r) {
		return new Rect(r.X, r.Y, r.Width, r.Height);
	}
	/// <summary>
	///		Convert from a <see cref="IntRect"/>.
	/// </summary>
	/// <param name="r">The <see cref="IntRect"/>.</param>
	/// <returns>The converted <see cref="Rect"/>.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Rect(in IntRect r) {
		return new Rect(r.X, r.Y, r.Width, r.Height);
	}
	/// <summary>
	///		Convert to a <see cref="IntRect"/>.
	/// </summary>
	/// <returns>The converted <see cref="IntRect"/>.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator IntRect(in Rect r) {
		// Truncates toward zero component by component, the same way as the
		// System.Drawing.Rectangle conversion.
		return new IntRect((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
	}
	/// <summary>
	///		Convert to a <see cref="Ixmeno.Physics2D.Collision.AABB"/>.
	/// </summary>
	/// <returns>The converted <see cref="Ixmeno.Physics2D.Collision.AABB"/>.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Ixmeno.Physics2D.Collision.AABB(in Rect r) {
		// Passes the center, cast to System.Numerics.Vector2, along with the full Width and
		// Height.
		return new Ixmeno.Physics2D.Collision.AABB((System.Numerics.Vector2)r.Center, r.Width, r.Height);
	}
	/// <summary>
	///		Convert from a <see cref="Ixmeno.Physics2D.Collision.AABB"/>.
	/// </summary>
	/// <param name="aabb">The <see cref="Ixmeno.Physics2D.Collision.AABB"/>.</param>
	/// <returns>The converted <see cref="Rect"/>.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Rect(in Ixmeno.Physics2D.Collision.AABB aabb) {
		// LowerBound becomes the top-left corner and UpperBound - LowerBound becomes the size.
		Vector2 min = (Vector2)aabb.LowerBound;
		Vector2 size = (Vector2)(aabb.UpperBound - aabb.LowerBound);
		return new Rect(in min, in size);
	}

	#endregion


	#region IRect
	/// <summary>
	/// Generic overloads pass this rectangle and the shape to GeometryHelpers. Calls whose argument
	/// has a statically known shape type bind to the specific overloads below.
	/// </summary>
	public readonly bool Contains(in IShape s) { return GeometryHelpers.Contains<Rect>(this, s); }
	bool IShapeMethods<I2DShape>.Contains(in I2DShape s) { return GeometryHelpers.Contains<Rect>(this, s); }
	bool IShapeMethods<IBounded2DShape>.Contains(in IBounded2DShape s) { return GeometryHelpers.Contains<Rect>(this, s); }

	#region ::: Rect API
	/// <summary>
	/// Edges are inclusive, so the point (10,10) is inside (0,0,10,10). With a negative Width no
	/// point passes, because Left is then greater than Right.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Vector2 p) { return p.X >= Left && p.X <= Right && p.Y >= Top && p.Y <= Bottom; }

	/// <summary>
	/// Inclusive on all four sides, so a rectangle equal to this one is contained.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Rect r) { return r.Left >= Left && r.Right <= Right && r.Top >= Top && r.Bottom <= Bottom; }
	public readonly bool Contains(in RotRect rr) {
		// With zero rotation the plain rectangle test applies. Otherwise rr.Location is the pivot
		// that the other corners are rotated about, so it is tested unrotated and first. The
		// remaining three corners of rr.Rect are then rotated about it with the precomputed sine
		// and cosine, and all of them must be inside.
		if((float)rr.Rotation == 0f) { return Contains(rr.Rect); }
		Vector2 pos = rr.Location;
		if(!Contains(pos)) { return false; }
		float sin, cos;
		Mathx.SinCos((float)rr.Rotation, out sin, out cos);
		return Contains(rr.Rect.TopRightCorner.RotateAround(pos, cos, sin)) &&
			Contains(rr.Rect.BottomLeftCorner.RotateAround(pos, cos, sin)) &&
			Contains(rr.Rect.BottomRightCorner.RotateAround(pos, cos, sin));
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Segment segment) { return Contains(in segment.Point1) && Contains(in segment.Point2); }
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Circle circle) {
		// Compares the circle's axis-aligned extent with the edges; for example, center (5,5) with
		// radius 5 fits exactly in (0,0,10,10).
		return circle.Center.X - circle.Radius >= Left && circle.Center.X + circle.Radius <= Right &&
			circle.Center.Y - circle.Radius >= Top && circle.Center.Y + circle.Radius <= Bottom;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Sector sector) { Rect r = sector.BoundingRect; return Contains(in r); }
	/// <summary>
	/// Lines and rays are unbounded, so no rectangle can contain them.
	/// </summary>
	readonly bool IShapeMethods<Line>.Contains(in Line line) { return false; }
	readonly bool IShapeMethods<Ray>.Contains(in Ray ray) { return false; }
	#endregion

	/// <summary>
	/// Generic ContainedBy calls are passed to GeometryHelpers with this rectangle as the inner
	/// shape.
	/// </summary>
	readonly bool IShapeMethods<IShape>.ContainedBy(in IShape s) { return GeometryHelpers.ContainedBy<Rect>(this, s); }
	bool IShapeMethods<I2DShape>.ContainedBy(in I2DShape s) { return GeometryHelpers.ContainedBy<Rect>(this, s); }
	bool IShapeMethods<IBounded2DShape>.ContainedBy(in IBounded2DShape s) { return GeometryHelpers.ContainedBy<Rect>(this, s); }


	#region ::: Other API
	/// <summary>
	/// Each ContainedBy reverses the question by asking the other shape whether it contains this
	/// rectangle.
	/// </summary>
	readonly bool IShapeMethods<Circle>.ContainedBy(in Circle circle) { return circle.Contains(in this); }
	readonly bool IShapeMethods<Line>.ContainedBy(in Line line) { return line.Contains(in this); }
	readonly bool IShapeMethods<Ray>.ContainedBy(in Ray ray) { return ray.Contains(in this); }
	readonly bool IShapeMethods<Rect>.ContainedBy(in Rect rect) { return rect.Contains(in this); }
	readonly bool IShapeMethods<RotRect>.ContainedBy(in RotRect rr) { return rr.Contains(in this); }
	readonly bool IShapeMethods<Sector>.ContainedBy(in Sector sector) { return sector.Contains(in this); }
	readonly bool IShapeMethods<Segment>.ContainedBy(in Segment segment) { return segment.Contains(in this); }
	#endregion

	// IntersectsWith

	#region ::: Generic Methods
	/// <summary>
	///		Test if the <see cref="Rect"/> intersects with another
	///		<see cref="IShape"/>.
	/// </summary>
	/// <param name="s">The shape.</param>
	/// <returns><see langword="true"/> if the shapes intersect.</returns>
	public readonly bool IntersectsWith(in IShape s) { return GeometryHelpers.IntersectsWith<Rect>(this, s); }
	bool IShapeMethods<I2DShape>.IntersectsWith(in I2DShape s) { return GeometryHelpers.IntersectsWith<Rect>(this, s); }
	bool IShapeMethods<IBounded2DShape>.IntersectsWith(in IBounded2DShape s) { return GeometryHelpers.IntersectsWith<Rect>(this, s); }
	#endregion

	#region ::: Rect API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IntersectsWith(in Rect rect) {
		// Separating-axis test with strict overlap: rectangles that only share an edge do not
		// intersect. For example, (0,0,10,10) and (10,0,5,5) fail because Right 10 <= Left 10.
		return !(Right <= rect.Left || Left >= rect.Right || Bottom <= rect.Top || Top >= rect.Bottom);
	}
	#endregion

	#region ::: Other API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IntersectsWith(in Sector sector) { return sector.IntersectsWith(in this); }
	/// <summary>
	/// Unlike the rectangle test, a point lying on an edge counts, because Contains is inclusive.
	/// </summary>
	readonly bool IShapeMethods<Vector2>.IntersectsWith(in Vector2 point) { return Contains(point); }
	#endregion


	// FindIntersection

	#region ::: Generic Methods
	/// <summary>
	///		Find where the <see cref="Rect"/> intersects with another
	///		<see cref="IShape"/>.
	/// </summary>
	/// <param name="s">The shape.</param>
	/// <returns>The intersection points.</returns>
	public readonly IShape FindIntersection(in IShape s) { return GeometryHelpers.FindIntersection<Rect>(this, s); }
	IShape IShapeMethods<I2DShape>.FindIntersection(in I2DShape s) { return GeometryHelpers.FindIntersection<Rect>(this, s); }
	IShape IShapeMethods<IBounded2DShape>.FindIntersection(in IBounded2DShape s) { return GeometryHelpers.FindIntersection<Rect>(this, s); }
	#endregion

	#region ::: Rect API
	/// <summary>
	///		Find the intersection between two <see cref="Rect"/>s.
	/// </summary>
	/// <param name="rect">The other rectangle.</param>
	/// <returns>The intersection rectangle.</returns>
	public readonly Rect? FindIntersection(in Rect rect) {
		// The overlap takes the larger left and top edges and the smaller right and bottom edges.
		// For example, (0,0,10,10) with (5,5,10,10) gives (5,5,5,5). An empty or zero-width or
		// zero-height overlap returns null, so edge-touching rectangles give null, matching
		// IntersectsWith.
		Rect r = Rect.FromEdges(
			Mathx.Max(this.Left, rect.Left),
			Mathx.Max(this.Top, rect.Top),
			Mathx.Min(this.Right, rect.Right),
			Mathx.Min(this.Bottom, rect.Bottom));
		return (r.Left >= r.Right || r.Top >= r.Bottom) ? (Rect?)null : r;
	}
	/// <summary>
	/// The Rect? result boxes to a null reference when there is no overlap and to a boxed Rect
	/// otherwise.
	/// </summary>
	readonly IShape IShapeMethods<Rect>.FindIntersection(in Rect s) { return FindIntersection(in s); }
	#endregion

	#region ::: Segment API
	readonly IShape IShapeMethods<Segment>.FindIntersection(in Segment s) { return FindIntersection(in s); }
	public readonly Segment? FindIntersection(in Segment segment) {
		// Cohen–Sutherland clipping. Each pass accepts when both codes are zero and rejects when
		// both ends lie beyond a common side. Otherwise it moves the end with the larger code onto
		// the first side it is beyond, in the order Bottom, Top, Right, Left. Equal nonzero codes
		// share a bit and are rejected first, so oout == oc1 singles out one end. For example,
		// (0,0,10,10) with (-5,5)-(5,5): a's code is Left, a moves to (0,5), and the result is
		// (0,5)-(5,5).
		Vector2 a = segment.Point1, b = segment.Point2;
		Outcode oc1 = GetOutcode(a);
		Outcode oc2 = GetOutcode(b);

		while(true) {
			if((oc1 | oc2) == 0) { return new Segment(in a, in b); }
			else if((oc1 & oc2) != 0) { return null; }
			Outcode oout = (Outcode)Mathx.Max((int)oc1, (int)oc2);
			Vector2 p;
			if((oout & Outcode.Bottom) != 0) {
				// Solves the segment's line at y = Bottom for x. The chosen end is below Bottom
				// and the other end is not, otherwise the pair would have been rejected, so b.Y -
				// a.Y is nonzero here.
				p = new Vector2(a.X + (b.X - a.X) * (this.Bottom - a.Y) / (b.Y - a.Y), this.Bottom);
			} else if((oout & Outcode.Top) != 0) {
				p = new Vector2(a.X + (b.X - a.X) * (this.Top - a.Y) / (b.Y - a.Y), this.Top);
			} else if((oout & Outcode.Right) != 0) {
				p = new Vector2(this.Right, a.Y + (b.Y - a.Y) * (this.Right - a.X) / (b.X - a.X));
			} else {
				p = new Vector2(this.Left, a.Y + (b.Y - a.Y) * (this.Left - a.X) / (b.X - a.X));
			}
			// The replaced end now lies on an edge line, so its new code lacks that side's bit,
			// and each pass removes at least one bit.
			if(oout == oc1) {
				a = p;
				oc1 = GetOutcode(p);
			} else {
				b = p;
				oc2 = GetOutcode(p);
			}
		}
	}
	#endregion

	#region ::: Ray API
	readonly IShape IShapeMethods<Ray>.FindIntersection(in Ray s) { return FindIntersection(in s); }
	public readonly Segment? FindIntersection(in Ray ray) {
		// Point1 is the start and gets an ordinary code. Point2 stands for the far end:
		// GetOutcode(b, a) sets each axis's bit from the direction a to b, and Ray1 keeps the code
		// nonzero and larger than any plain code, so the far end is clipped first. For example, on
		// (0,0,10,10) a ray from (5,5) toward (6,5) codes Right|Ray1, is clipped to (10,5), and
		// returns (5,5)-(10,5). A ray from (-5,5) heading left shares Left with its start and
		// returns null.
		Vector2 a = ray.Point1, b = ray.Point2;
		Outcode oc1 = GetOutcode(a);
		Outcode oc2 = GetOutcode(b, a) | Outcode.Ray1;

		while(true) {
			if((oc1 | oc2) == 0) { return new Segment(in a, in b); }
			else if((oc1 & oc2) != 0) { return null; }
			Outcode oout = (Outcode)Mathx.Max((int)oc1, (int)oc2);
			Vector2 p;
			if((oout & Outcode.Bottom) != 0) {
				p = new Vector2(a.X + (b.X - a.X) * (this.Bottom - a.Y) / (b.Y - a.Y), this.Bottom);
			} else if((oout & Outcode.Top) != 0) {
				p = new Vector2(a.X + (b.X - a.X) * (this.Top - a.Y) / (b.Y - a.Y), this.Top);
			} else if((oout & Outcode.Right) != 0) {
				p = new Vector2(this.Right, a.Y + (b.Y - a.Y) * (this.Right - a.X) / (b.X - a.X));
			} else {
				p = new Vector2(this.Left, a.Y + (b.Y - a.Y) * (this.Left - a.X) / (b.X - a.X));
			}
			if(oout == oc1) {
				a = p;
				oc1 = GetOutcode(p);
			} else {
				b = p;
				oc2 = GetOutcode(p);
			}
		}
	}
	#endregion

	#region ::: Line API
	readonly IShape IShapeMethods<Line>.FindIntersection(in Line s) { return FindIntersection(in s); }
	public readonly Segment? FindIntersection(in Line line) {
		Vector2 a = line.Point1, b = line.Point2;
		// Both ends are treated as unbounded. Each end takes the other end's region bits,
		// overridden by the direction pointing away from it, and carries Ray1 or Ray2. Ray2 is
		// larger, so Point2's end is clipped before Point1's. A line wholly beyond one side is
		// rejected: a horizontal line at y = -5 over (0,0,10,10) gives Left|Top|Ray1 and
		// Right|Top|Ray2, which share Top, so the result is null.
		Outcode oc1 = GetOutcode(a, b) | Outcode.Ray1;
		Outcode oc2 = GetOutcode(b, a) | Outcode.Ray2;

		while(true) {
			if((oc1 | oc2) == 0) { return new Segment(in a, in b); }
			else if((oc1 & oc2) != 0) { return null; }
			Outcode oout = (Outcode)Mathx.Max((int)oc1, (int)oc2);
			Vector2 p;
			if((oout & Outcode.Bottom) != 0) {
				p = new Vector2(a.X + (b.X - a.X) * (this.Bottom - a.Y) / (b.Y - a.Y), this.Bottom);
			} else if((oout & Outcode.Top) != 0) {
				p = new Vector2(a.X + (b.X - a.X) * (this.Top - a.Y) / (b.Y - a.Y), this.Top);
			} else if((oout & Outcode.Right) != 0) {
				p = new Vector2(this.Right, a.Y + (b.Y - a.Y) * (this.Right - a.X) / (b.X - a.X));
			} else {
				p = new Vector2(this.Left, a.Y + (b.Y - a.Y) * (this.Left - a.X) / (b.X - a.X));
			}
			if(oout == oc1) {
				a = p;
				oc1 = GetOutcode(p);
			} else {
				b = p;
				oc2 = GetOutcode(p);
			}
		}
	}
	#endregion

	/// <summary>
	/// These three shape pairs throw NotSupportedException instead of returning a shape.
	/// </summary>
	readonly IShape IShapeMethods<Circle>.FindIntersection(in Circle s) { throw new NotSupportedException(); }
	readonly IShape IShapeMethods<RotRect>.FindIntersection(in RotRect s) { throw new NotSupportedException(); }
	readonly IShape IShapeMethods<Sector>.FindIntersection(in Sector s) { throw new NotSupportedException(); }
	/// <summary>
	/// A point inside the rectangle, edges included, is returned boxed; any other point gives null.
	/// </summary>
	readonly IShape IShapeMethods<Vector2>.FindIntersection(in Vector2 point) { return Contains(point) ? (IShape)point : null; }


	// DistanceTo

	#region ::: Generic Methods
	/// <summary>
	///		Calculate the minimum distance between the <see cref="Rect"/> and a <see cref="IShape"/>.
	/// </summary>
	/// <param name="s">The shape.</param>
	/// <returns>The distance.</returns>
	public readonly float DistanceTo(in IShape s) { return GeometryHelpers.DistanceTo<Rect>(this, s); }
	float IShapeMethods<I2DShape>.DistanceTo(in I2DShape s) { return GeometryHelpers.DistanceTo<Rect>(this, s); }
	float IShapeMethods<IBounded2DShape>.DistanceTo(in IBounded2DShape s) { return GeometryHelpers.DistanceTo<Rect>(this, s); }
	#endregion
	#region ::: Generic Methods
	/// <summary>
	///		Calculate the minimum squared distance between the <see cref="Rect"/> and a <see cref="IShape"/>.
	/// </summary>
	/// <param name="s">The shape.</param>
	/// <returns>The squared distance.</returns>
	public readonly float DistanceSquaredTo(in IShape s) { return GeometryHelpers.DistanceSquaredTo<Rect>(this, s); }
	float IShapeMethods<I2DShape>.DistanceSquaredTo(in I2DShape s) { return GeometryHelpers.DistanceSquaredTo<Rect>(this, s); }
	float IShapeMethods<IBounded2DShape>.DistanceSquaredTo(in IBounded2DShape s) { return GeometryHelpers.DistanceSquaredTo<Rect>(this, s); }
	#endregion

	#region ::: Vector2 API
	/// <summary>
	///		Calculate the minimum distance between the <see cref="Rect"/> and a <see cref="Vector2"/>.
	/// </summary>
	/// <param name="point">The point.</param>
	/// <returns>The distance.</returns>
	public readonly float DistanceTo(in Vector2 point) {
		// Splits the plane into nine regions by the edges. In a corner region the distance is to
		// that corner, beside an edge it is the gap along one axis, and inside it is zero. For
		// example, (0,0,10,10) to (13,14) is the distance to (10,10), which is 5. Points exactly
		// on Right or Bottom fall into outer regions, where the gap is zero.
		if(point.X < this.Left) {
			if(point.Y < this.Top) {
				return point.DistanceTo(TopLeftCorner);
			} else if(point.Y < this.Bottom) {
				return this.Left - point.X;
			} else {
				return point.DistanceTo(BottomLeftCorner);
			}
		} else if(point.X < this.Right) {
			if(point.Y < this.Top) {
				return this.Top - point.Y;
			} else if(point.Y < this.Bottom) {
				return 0f;
			} else {
				return point.Y - this.Bottom;
			}
		} else {
			if(point.Y < this.Top) {
				return point.DistanceTo(TopRightCorner);
			} else if(point.Y < this.Bottom) {
				return point.X - this.Right;
			} else {
				return point.DistanceTo(BottomRightCorner);
			}
		}
	}
	/// <summary>
	///		Calculate the minimum squared distance between a <see cref="Rect"/> and a <see cref="Vector2"/>.
	/// </summary>
	/// <param name="point">The point.</param>
	/// <returns>The distance.</returns>
	public readonly float DistanceSquaredTo(in Vector2 point) {
		// Same nine-region split as DistanceTo, but it squares the one-axis gaps and uses squared
		// corner distances, so no square root is taken.
		if(point.X < this.Left) {
			if(point.Y < this.Top) {
				return point.DistanceSquaredTo(TopLeftCorner);
			} else if(point.Y < this.Bottom) {
				return (this.Left - point.X).Squared();
			} else {
				return point.DistanceSquaredTo(BottomLeftCorner);
			}
		} else if(point.X < this.Right) {
			if(point.Y < this.Top) {
				return (this.Top - point.Y).Squared();
			} else if(point.Y < this.Bottom) {
				return 0f;
			} else {
				return (point.Y - this.Bottom).Squared();
			}
		} else {
			if(point.Y < this.Top) {
				return point.DistanceSquaredTo(TopRightCorner);
			} else if(point.Y < this.Bottom) {
				return (point.X - this.Right).Squared();
			} else {
				return point.DistanceSquaredTo(BottomRightCorner);
			}
		}
	}
	#endregion

	#region ::: Circle API
	/// <summary>
	///		Calculate the distance between the rect and a <see cref="Circle"/>.
	/// </summary>
	/// <param name="circle">The circle.</param>
	/// <returns>The distance.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceTo(in Circle circle) {
		// The distance to the center minus the radius, floored at zero so overlapping circles give
		// 0. For example, center (13,14) with radius 2 on (0,0,10,10) gives 5 - 2 = 3.
		return Mathx.Max(DistanceTo(circle.Center) - circle.Radius, 0);
	}
	/// <summary>
	///		Calculate the squared distance between the rect and a <see cref="Circle"/>.
	/// </summary>
	/// <param name="circle">The circle.</param>
	/// <returns>The distance.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceSquaredTo(in Circle circle) {
		// Squares the clamped distance, so unlike the point version it still takes a square root.
		return DistanceTo(in circle).Squared();
	}
	#endregion

	#region ::: Sector API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceTo(in Sector sector) {
		// Defers to the sector, so both call directions give the same value.
		return sector.DistanceTo(in this);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceSquaredTo(in Sector sector) {
		return sector.DistanceSquaredTo(in this);
	}
	#endregion

	#region ::: Rect API
	/// <summary>
	///		Calculate the distance between two <see cref="Rect"/>s.
	/// </summary>
	/// <param name="rect">The second rectangle.</param>
	/// <returns>The distance.</returns>
	public readonly float DistanceTo(in Rect rect) {
		// First places the other rectangle horizontally: wholly left, then the branch taken when
		// rect.Left or rect.Right is below this.Right, otherwise right. It then places it
		// vertically the same way. Corner cases use the distance between facing corners and side
		// cases use a one-axis gap. For example, this (0,0,10,10) and rect (20,0,5,5) fall to the
		// right branch, rect.Top 0 < 10 picks the side case, and the result is 20 - 10 = 10.
		if(rect.Right < this.Left) {
			if(rect.Bottom < this.Top) {
				return rect.BottomRightCorner.DistanceTo(TopLeftCorner);
			} else if(rect.Top < this.Bottom || rect.Bottom < this.Bottom) {
				return this.Left - rect.Right;
			} else {
				return rect.TopRightCorner.DistanceTo(BottomLeftCorner);
			}
		} else if(rect.Left < this.Right || rect.Right < this.Right) {
			if(rect.Bottom < this.Top) {
				return this.Top - rect.Bottom;
			} else if(rect.Top < this.Bottom || rect.Bottom < this.Bottom) {
				return 0f;
			} else {
				return rect.Top - this.Bottom;
			}
		} else {
			if(rect.Bottom < this.Top) {
				return rect.BottomLeftCorner.DistanceTo(TopRightCorner);
			} else if(rect.Top < this.Bottom || rect.Bottom < this.Bottom) {
				return rect.Left - this.Right;
			} else {
				return rect.TopLeftCorner.DistanceTo(BottomRightCorner);
			}
		}
	}
	/// <summary>
	///		Calculate the squared distance between two <see cref="Rect"/>s.
	/// </summary>
	/// <param name="rect">The second rectangle.</param>
	/// <returns>The squared distance.</returns>
	public readonly float DistanceSquaredTo(in Rect rect) {
		// Same branch structure as DistanceTo(in Rect), with squared corner distances and squared
		// gaps.
		if(rect.Right < this.Left) {
			if(rect.Bottom < this.Top) {
				return rect.BottomRightCorner.DistanceSquaredTo(TopLeftCorner);
			} else if(rect.Top < this.Bottom || rect.Bottom < this.Bottom) {
				return (this.Left - rect.Right).Squared();
			} else {
				return rect.TopRightCorner.DistanceSquaredTo(BottomLeftCorner);
			}
		} else if(rect.Left < this.Right || rect.Right < this.Right) {
			if(rect.Bottom < this.Top) {
				return (this.Top - rect.Bottom).Squared();
			} else if(rect.Top < this.Bottom || rect.Bottom < this.Bottom) {
				return 0f;
			} else {
				return (rect.Top - this.Bottom).Squared();
			}
		} else {
			if(rect.Bottom < this.Top) {
				return rect.BottomLeftCorner.DistanceSquaredTo(TopRightCorner);
			} else if(rect.Top < this.Bottom || rect.Bottom < this.Bottom) {
				return (rect.Left - this.Right).Squared();
			} else {
				return rect.TopLeftCorner.DistanceSquaredTo(BottomRightCorner);
			}
		}
	}
	#endregion

	#region ::: RotRect API
	/// <summary>
	///		Calculate the distance between a <see cref="Rect"/> and
	///		a <see cref="RotRect"/>.
	/// </summary>
	/// <param name="rr">The rectangle.</param>
	/// <returns>The distance.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceTo(in RotRect rr) {
		// Zero rotation reuses the plain-rectangle test. Otherwise rr's center is rotated about
		// rr.Location and classified with GetOutcode; a center inside this rectangle gives 0. For
		// each axis on which the center is outside, the matching edge of this rectangle is rotated
		// about the same pivot by the opposite angle (negated sine) into rr's unrotated frame, and
		// its distance to rr.Rect is measured. The smallest such distance is returned.
		if(rr.Rotation == Direction.Zero) { return DistanceTo(rr.Rect); }
		float sin, cos;
		Mathx.SinCos((float)rr.Rotation, out sin, out cos);
		Vector2 pos = rr.Location;
		Vector2 rrcRot = rr.Rect.Center.RotateAround(pos, cos, sin);
		Outcode oc = GetOutcode(rrcRot);
		if(oc == 0) { return 0f; }
		float dist = float.PositiveInfinity;
		if((oc & Outcode.Left) != 0) {
			dist = Mathx.Min(dist, rr.Rect.DistanceTo(LeftEdge.RotateAround(pos, cos, -sin)));
		} else if((oc & Outcode.Right) != 0) {
			dist = Mathx.Min(dist, rr.Rect.DistanceTo(RightEdge.RotateAround(pos, cos, -sin)));
		}
		if((oc & Outcode.Top) != 0) {
			dist = Mathx.Min(dist, rr.Rect.DistanceTo(TopEdge.RotateAround(pos, cos, -sin)));
		} else if((oc & Outcode.Bottom) != 0) {
			dist = Mathx.Min(dist, rr.Rect.DistanceTo(BottomEdge.RotateAround(pos, cos, -sin)));
		}
		return dist;
	}
	/// <summary>
	///		Calculate the squared distance between a <see cref="Rect"/> and
	///		a <see cref="RotRect"/>.
	/// </summary>
	/// <param name="rr">The rectangle.</param>
	/// <returns>The squared distance.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly float DistanceSquaredTo(in RotRect rr) {
		// Same steps as DistanceTo(in RotRect), but each edge distance is squared.
		if(rr.Rotation == Direction.Zero) { return DistanceSquaredTo(rr.Rect); }
		float sin, cos;
		Mathx.SinCos((float)rr.Rotation, out sin, out cos);
		Vector2 pos = rr.Location;
		Vector2 rrcRot = rr.Rect.Center.RotateAround(pos, cos, sin);
		Outcode oc = GetOutcode(rrcRot);
		if(oc == 0) { return 0f; }
		float dist = float.PositiveInfinity;
		if((oc & Outcode.Left) != 0) {
			dist = Mathx.Min(dist, rr.Rect.DistanceSquaredTo(LeftEdge.RotateAround(pos, cos, -sin)));
		} else if((oc & Outcode.Right) != 0) {
			dist = Mathx.Min(dist, rr.Rect.DistanceSquaredTo(RightEdge.RotateAround(pos, cos, -sin)));
		}
		if((oc & Outcode.Top) != 0) {
			dist = Mathx.Min(dist, rr.Rect.DistanceSquaredTo(TopEdge.RotateAround(pos, cos, -sin)));
		} else if((oc & Outcode.Bottom) != 0) {
			dist = Mathx.Min(dist, rr.Rect.DistanceSquaredTo(BottomEdge.RotateAround(pos, cos, -sin)));
		}
		return dist;
	}
	#endregion

	// IsLeftOf

	#region ::: float API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsLeftOf(float x) { return Right < x; }
	#endregion

	// IsRightOf

	#region ::: float API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsRightOf(float x) { return Left > x; }
	#endregion

	// IsAbove

	#region ::: float API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsAbove(float y) { return Bottom < y; }
	#endregion

	// IsBelow

	#region ::: float API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool IsBelow(float y) { return Top > y; }
	#endregion

	// Inflate
	// Regularize
	// ClampPoint


	#region ::: float API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Rect Inflate(float x, float y) {
		// Each side moves outward by the amount, so the size grows by twice it; for example,
		// (0,0,10,10).Inflate(2,1) gives (-2,-1,14,12). Negative amounts shrink the rectangle and
		// can drive its size negative.
		return new Rect(X - x, Y - y, Width + x * 2, Height + y * 2);
	}
	#endregion

	#region ::: Vector2 API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Rect Inflate(in Vector2 s) {
		return Inflate(s.X, s.Y);
	}
	#endregion
	#region ::: float API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Rect Inflate(float amount) {
		// Applies the same amount on both axes.
		return Inflate(amount, amount);
	}
	#endregion

	// Regularize

	#region ::: Rect API
	/// <summary>
	///		Convert the <see cref="Rect"/> into a regular rectangle. (One
	///		with positive <see cref="Rect.Width"/> and <see cref="Rect.Height"/>.
	/// </summary>
	/// <returns>The regularized rectangle.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Rect Regularize() {
		// Works on a copy, so this rectangle is left unchanged. For a negative Width, X moves to
		// Right and the width flips sign, covering the same span; for example, X=10 and Width=-4
		// become X=6 and Width=4. X must be taken from Right before Width is negated, because
		// Right reads the old Width.
		Rect rect = this;
		if(rect.Width < 0) {
			rect.X = rect.Right;
			rect.Width = -rect.Width;
		}
		if(rect.Height < 0) {
			rect.Y = rect.Bottom;
			rect.Height = -rect.Height;
		}
		return rect;
	}
	#endregion

	#region ::: Vector2API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Vector2 ClampPoint(Vector2 point) {
		// The point parameter is a by-value copy, so changing it affects only the result. Each
		// axis is clamped to its edge range on its own, which gives the nearest point in the
		// rectangle; for example, (15,-3) on (0,0,10,10) becomes (10,0).
		if(point.X < this.Left) {
			point.X = this.Left;
		} else if(point.X > this.Right) {
			point.X = this.Right;
		}
		if(point.Y < this.Top) {
			point.Y = this.Top;
		} else if(point.Y > this.Bottom) {
			point.Y = this.Bottom;
		}
		return point;
	}
	#endregion
	#endregion

	/// <summary>
	/// Only the top-left corner is rotated about point. The size is unchanged, and radians becomes
	/// the RotRect's rotation.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly RotRect RotateAround(in Vector2 point, float radians) {
		Vector2 loc = this.Location;
		loc = loc.RotateAround(point, radians);
		Vector2 size = this.Size;
		return new RotRect(loc, size, (Direction)radians);
	}
	/// <summary>
	/// Same as RotateAround, with the origin as the pivot.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly RotRect RotateAroundOrigin(float radians) {
		Vector2 loc = this.Location;
		loc = loc.RotateAroundOrigin(radians);
		Vector2 size = this.Size;
		return new RotRect(loc, size, (Direction)radians);
	}
	/// <summary>
	/// Uses the current center as the pivot passed to RotateAround.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly RotRect RotateAroundCenter(float radians) {
		Vector2 center = this.Center;
		return RotateAround(center, radians);
	}

	/// <summary>
	/// The location and size vectors are each turned by the quarter turns. The turned size can have
	/// negative components, so Regularize moves the corner until Width and Height are non-negative
	/// over the same span.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Rect Rotate90(int rotations) {
		Vector2 loc = this.Location;
		loc = loc.Rotate90(rotations);
		Vector2 size = this.Size;
		size = size.Rotate90(rotations);
		Rect r = new Rect(loc, size);
		return r.Regularize();
	}
	/// <summary>
	/// Same as Rotate90, except the location turns about point while the size turns as a free
	/// vector.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Rect Rotate90Around(in Vector2 point, int rotations) {
		Vector2 loc = this.Location;
		loc = loc.Rotate90Around(point, rotations);
		Vector2 size = this.Size;
		size = size.Rotate90(rotations);
		Rect r = new Rect(loc, size);
		return r.Regularize();
	}

	#region ::: Private API
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private readonly Outcode GetOutcode(Vector2 point) {
		// Sets at most one horizontal and one vertical bit. A point lying on an edge gets no bit,
		// which matches the inclusive Contains.
		Outcode oc = 0;
		if(point.X < Left) {
			oc |= Outcode.Left;
		} else if(point.X > Right) {
			oc |= Outcode.Right;
		}
		if(point.Y < Top) {
			oc |= Outcode.Top;
		} else if(point.Y > Bottom) {
			oc |= Outcode.Bottom;
		}
		return oc;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private readonly Outcode GetOutcode(Vector2 point, Vector2 from) {
		// Starts from the region of from. On each axis where point differs from from, it replaces
		// that axis's bit with the direction from from toward point, as if point lay infinitely
		// far that way; an axis with no change keeps from's bit. For example, from (5,5) inside
		// (0,0,10,10) with point (6,5) gives Right only.
		Outcode oc = GetOutcode(from);
		if(point.X < from.X) {
			oc |= Outcode.Left;
			oc &= ~Outcode.Right;
		} else if(point.X > from.X) {
			oc |= Outcode.Right;
			oc &= ~Outcode.Left;
		}
		if(point.Y < from.Y) {
			oc |= Outcode.Top;
			oc &= ~Outcode.Bottom;
		} else if(point.Y > from.Y) {
			oc |= Outcode.Bottom;
			oc &= ~Outcode.Top;
		}
		return oc;
	}
	#endregion

	#region Serialization
	readonly void Serialization.Base.IBaseSerializable<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>.WriteTo(Serialization.ObjectText.ObjectTextSerializer s, ObjectText.IOTNode node, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
		// The written layout follows the node's existing shape. A list gets positional entries 0
		// to 3 as X, Y, Width, Height. A group that already holds the X/Y/Width/Height,
		// Left/Right/Top/Bottom or Location/Size keys is updated in that form, checked in that
		// order. Any other node falls back to reflective writing.
		if(node is ObjectText.OTListNode) {
			s.WriteToPath(node, "0", X, WriteFlags.None, null, member);
			s.WriteToPath(node, "1", Y, WriteFlags.None, null, member);
			s.WriteToPath(node, "2", Width, WriteFlags.None, null, member);
			s.WriteToPath(node, "3", Height, WriteFlags.None, null, member);
		} else if(node is ObjectText.OTGroupNode gn) {
			if(gn.Contains("X") && gn.Contains("Y") && gn.Contains("Width") && gn.Contains("Height")) {
				s.Write(gn["X"], X, WriteFlags.None, null, member);
				s.Write(gn["Y"], Y, WriteFlags.None, null, member);
				s.Write(gn["Width"], Width, WriteFlags.None, null, member);
				s.Write(gn["Height"], Height, WriteFlags.None, null, member);
			} else if(gn.Contains("Left") && gn.Contains("Right") && gn.Contains("Top") && gn.Contains("Bottom")) {
				s.Write(gn["Left"], Left, WriteFlags.None, null, member);
				s.Write(gn["Right"], Right, WriteFlags.None, null, member);
				s.Write(gn["Top"], Top, WriteFlags.None, null, member);
				s.Write(gn["Bottom"], Bottom, WriteFlags.None, null, member);
			} else if(gn.Contains("Location") && gn.Contains("Size")) {
				s.Write(gn["Location"], Location, WriteFlags.None, null, member);
				s.Write(gn["Size"], Size, WriteFlags.None, null, member);
			} else {
				s.ReflectiveWrite(gn, this, member: member);
			}
		} else {
			s.ReflectiveWrite(node, this, member: member);
		}
	}
	readonly void Serialization.Base.IBaseSerializable<Serialization.Binary.BinarySerializer, System.IO.BinaryWriter>.WriteTo(Serialization.Binary.BinarySerializer s, System.IO.BinaryWriter writer, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
		// Writes four singles in the order X, Y, Width, Height. The binary ReadContentFrom reads
		// them back in the same order, so the two must change together.
		writer.Write(X);
		writer.Write(Y);
		writer.Write(Width);
		writer.Write(Height);
	}
	readonly void Serialization.Base.IBaseSerializable<Serialization.ObjectBits.ObjectBitsSerializer, ObjectBits.OBNode>.WriteTo(Serialization.ObjectBits.ObjectBitsSerializer s, ObjectBits.OBNode node, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
		// Writes the same four values, in the same order, into the node's data writer, which the
		// using block disposes.
		using(var writer = node.GetDataWriter()) {
			writer.Write(X);
			writer.Write(Y);
			writer.Write(Width);
			writer.Write(Height);
		}
	}
	void Serialization.Base.IBaseContentDeserializable<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>.ReadContentFrom(Serialization.ObjectText.ObjectTextSerializer s, ObjectText.IOTNode source, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
		// Group nodes are matched in the same order as the writer: X/Y/Width/Height, then
		// Left/Right/Top/Bottom, then Location/Size. A group without any full key set, or a node
		// that is neither a group nor a list, throws DeserializeException naming the node's path.
		if(source is ObjectText.OTGroupNode gn) {
			if(gn.Contains("X") && gn.Contains("Y") && gn.Contains("Width") && gn.Contains("Height")) {
				X = s.Read<float>(gn["X"], ReadFlags.None, null, member);
				Y = s.Read<float>(gn["Y"], ReadFlags.None, null, member);
				Width = s.Read<float>(gn["Width"], ReadFlags.None, null, member);
				Height = s.Read<float>(gn["Height"], ReadFlags.None, null, member);
			} else if(gn.Contains("Left") && gn.Contains("Right") && gn.Contains("Top") && gn.Contains("Bottom")) {
				// The fields are zeroed, then the edge setters rebuild them: Left sets X, and
				// Right then sets Width = Right - X. For example, Left 2 and Right 8 give X 2 and
				// Width 6. Right must follow Left because it is measured from the new X; Top and
				// Bottom work the same way.
				X = Y = Width = Height = 0f;
				Left = s.Read<float>(gn["Left"], ReadFlags.None, null, member);
				Right = s.Read<float>(gn["Right"], ReadFlags.None, null, member);
				Top = s.Read<float>(gn["Top"], ReadFlags.None, null, member);
				Bottom = s.Read<float>(gn["Bottom"], ReadFlags.None, null, member);
			} else if(gn.Contains("Location") && gn.Contains("Size")) {
				// Location supplies X and Y and Size supplies Width and Height, so every zeroed
				// field is overwritten.
				X = Y = Width = Height = 0f;
				Location = s.Read<Vector2>(gn["Location"], ReadFlags.None, null, member);
				Size = s.Read<Vector2>(gn["Size"], ReadFlags.None, null, member);
			} else {
				throw new DeserializeException("Unable to deserialize Rect from node at path \"" + source.PathWithFile + "\".");
			}
		} else if(source is ObjectText.OTListNode ln) {
			// Positions 0 to 3 match the list layout the ObjectText writer produces.
			X = s.Read<float>(ln[0], ReadFlags.None, null, member);
			Y = s.Read<float>(ln[1], ReadFlags.None, null, member);
			Width = s.Read<float>(ln[2], ReadFlags.None, null, member);
			Height = s.Read<float>(ln[3], ReadFlags.None, null, member);
		} else {
			throw new DeserializeException("Unable to read a Rect from node at path \"" + source.PathWithFile + "\".");
		}
	}
	void Serialization.Base.IBaseContentDeserializable<Serialization.Binary.BinarySerializer, System.IO.BinaryReader>.ReadContentFrom(Serialization.Binary.BinarySerializer s, System.IO.BinaryReader source, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
		// The read order must mirror the binary writer's X, Y, Width, Height.
		X = source.ReadSingle();
		Y = source.ReadSingle();
		Width = source.ReadSingle();
		Height = source.ReadSingle();
	}
	void Serialization.Base.IBaseContentDeserializable<Serialization.ObjectBits.ObjectBitsSerializer, ObjectBits.OBNode>.ReadContentFrom(Serialization.ObjectBits.ObjectBitsSerializer s, ObjectBits.OBNode source, ProgressTracker progressTracker, System.Reflection.MemberInfo member) {
		// Reads the four singles back from the node's data reader in the order the ObjectBits
		// writer used.
		using(var reader = source.GetDataReader()) {
			X = reader.ReadSingle();
			Y = reader.ReadSingle();
			Width = reader.ReadSingle();
			Height = reader.ReadSingle();
		}
	}
	#endregion

	#region IEditor
	readonly EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags) {
		// Reports EditorFormFactor.Inline for every member and flag combination.
		return EditorFormFactor.Inline;
	}
	object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags) {
		// The X/Y/W/H versus L/T/R/B choice is held in a gui variable keyed by curPath +
		// ".useLtrb", so each edited path keeps its own mode.
		var useLtrb = gui.GetVariable<bool>(curPath + ".useLtrb");
		ContextMenuRef ctxMenu;
		using(gui.ContextMenu(out ctxMenu)) {
			// val is true while X/Y/W/H is active. Each radio item changes the mode only when
			// clicked while it is not the active one, so clicking the current choice again does
			// nothing.
			var val = !(bool)useLtrb;
			var xywhClicked = gui.MenuToggleItem(ToggleButton.Style.Radio, "XYWH", val);
			if(xywhClicked && !val) {
				useLtrb.Value = false;
			}
			var ltrbClicked = gui.MenuToggleItem(ToggleButton.Style.Radio, "LTRB", !val);
			if(ltrbClicked && val) {
				useLtrb.Value = true;
			}
		}
		// The whole editor is one region that carries the read-only state from flags and the mode
		// context menu built above.
		using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, EditorHelpers.ReadOnly(flags), ctxMenu, EditorHelpers.ContextMenuTooltip)) {
			if((bool)useLtrb) {
				using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
					using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
						QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
						gui.Label("L:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
						// In L/T/R/B mode edits go through the edge setters. Changing Left or Top
						// keeps the opposite edge in place and adjusts the size, while changing
						// Right or Bottom alters only the size.
						Left = gui.SingleEditField(Left);
					}
					using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
						QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
						gui.Label("T:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
						Top = gui.SingleEditField(Top);
					}
				}
				using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
					using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
						QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
						gui.Label("R:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
						Right = gui.SingleEditField(Right);
					}
					using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
						QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
						gui.Label("B:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
						Bottom = gui.SingleEditField(Bottom);
					}
				}
			} else {
				using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
					using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
						QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
						gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
						// In X/Y/W/H mode the fields are edited by reference, so changing X or Y
						// moves the rectangle without resizing it.
						gui.SingleEditField(ref X);
					}
					using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
						QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
						gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
						gui.SingleEditField(ref Y);
					}
				}
				using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
					using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
						QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
						gui.Label("W:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
						gui.SingleEditField(ref Width);
					}
					using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
						QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0f, 0f))) {
						gui.Label("H:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
						gui.SingleEditField(ref Height);
					}
				}
			}
		}
		// Returns the edited rectangle, boxed, as the result of the edit.
		return this;
	}
	#endregion
}
