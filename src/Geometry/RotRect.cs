/*
 * Models a rectangle turned about its top-left corner and answers containment, intersection,
 * distance and side queries against the other shape types. Most queries carry the other shape into
 * the rect's own frame through the private ToLocal helpers, turning it by minus Rotation about
 * Location. They then hand it to the matching Geometry.Rect method on the unturned Rect, and a
 * segment clipped there is turned back with ToWorld. The Contains, IntersectsWith and
 * FindIntersection overloads for non-RotRect shapes skip the turn when Rotation is zero, since
 * both frames then coincide. ContainedBy asks the other shape the reverse question, and the
 * interface-typed overloads pass the pair to GeometryHelpers. Corners, edges and the bounding rect
 * are rebuilt from Rect and Rotation on every read; nothing is cached.
 */
using System;
using System.Runtime.CompilerServices;
using Ixmeno.Serialization;
using Ixmeno.PortableHashing;
using Ixmeno.Developer.Editing;

namespace Ixmeno.Geometry;

/// <summary>
/// An axis-aligned <see cref="Geometry.Rect"/> turned by <see cref="Rotation"/> about its
/// location (the top-left corner). Queries rotate the other shape the opposite way about that
/// corner, into the rect's own frame, and answer there with the <see cref="Geometry.Rect"/>
/// methods.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
public partial struct RotRect : IBounded2DShape, IShapeMethods<Circle>, IShapeMethods<Line>, IShapeMethods<Ray>, IShapeMethods<Rect>, IShapeMethods<RotRect>, IShapeMethods<Sector>, IShapeMethods<Segment>, IShapeMethods<Vector2>, IEquatable<RotRect>
{
    /// <summary>
    /// The rect before rotation.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash, Editable]
    public Rect Rect;

    /// <summary>
    /// The turn about <see cref="Location"/>, counter-clockwise in math terms (clockwise on screen,
    /// where Y grows downward).
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash, Editable]
    public Direction Rotation;

    #region Constructors
    /// <summary>
    /// location becomes the pivot and top-left corner of the unturned rect, and size is its width
    /// and height before turning.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RotRect(in Vector2 location, in Vector2 size, Direction rotation)
    {
        Rect = new Rect(in location, in size);
        Rotation = rotation;
    }

    /// <summary>
    /// Builds an unturned rect, so the overloads that test for Direction.Zero hand it straight to
    /// Rect without any trigonometry.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RotRect(float x, float y, float width, float height)
    {
        Rect = new Rect(x, y, width, height);
        Rotation = Direction.Zero;
    }
    #endregion

    #region Measurements
    public readonly Vector2 Location { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Rect.Location; }
    public readonly float X { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Rect.X; }
    public readonly float Y { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Rect.Y; }
    /// <summary>
    /// Width and Height are the unturned sizes; turning keeps lengths, so they stay the lengths of
    /// the turned edges.
    /// </summary>
    public readonly float Width { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Rect.Width; }
    public readonly float Height { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Rect.Height; }

    /// <summary>
    /// The corners go round the rect: Corner1 is the pivot (the rect's top-left), then the turned
    /// top-right, bottom-right and bottom-left corners.
    /// </summary>
    public readonly Vector2 Corner1 { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => Rect.Location; }
    /// <summary>
    /// Each corner is the unturned corner turned by Rotation about the pivot, recomputed on every
    /// read. With the pivot at (0, 0), size 10 by 2 and a quarter turn, the top-right corner (10,
    /// 0) goes to (0, 10), bottom-right (10, 2) to (-2, 10) and bottom-left (0, 2) to (-2, 0).
    /// </summary>
    public readonly Vector2 Corner2 { get => Rect.TopRightCorner.RotateAround(Rect.Location, (float)Rotation); }
    public readonly Vector2 Corner3 { get => Rect.BottomRightCorner.RotateAround(Rect.Location, (float)Rotation); }
    public readonly Vector2 Corner4 { get => Rect.BottomLeftCorner.RotateAround(Rect.Location, (float)Rotation); }

    /// <summary>
    /// The edges join the corners in order, the last one closing back to Corner1.
    /// </summary>
    public readonly Segment Edge1 { get => new(Corner1, Corner2); }
    /// <summary>
    /// Edge2 and Edge4 run along the height and Edge1 and Edge3 along the width, whatever the
    /// rotation.
    /// </summary>
    public readonly Segment Edge2 { get => new(Corner2, Corner3); }
    public readonly Segment Edge3 { get => new(Corner3, Corner4); }
    public readonly Segment Edge4 { get => new(Corner4, Corner1); }

    public readonly Rect BoundingRect
    {
        get
        {
            // With no turn the rect itself, passed through Regularize, is the bound, and the four
            // corner rotations are skipped.
            if (Rotation == Direction.Zero)
                return Rect.Regularize();
            // Copied to locals so they can be passed by in; each getter does its own rotation. For
            // the quarter-turned 10 by 2 example the corners (0,0), (0,10), (-2,10) and (-2,0)
            // give a bound from x -2 to 0 and y 0 to 10.
            Vector2 c1 = Corner1, c2 = Corner2, c3 = Corner3, c4 = Corner4;
            return Rect.BoundPoints(in c1, in c2, in c3, in c4);
        }
    }
    #endregion

    #region Equality
    /// <summary>
    /// Only a boxed RotRect can compare equal; null or any other type gives false.
    /// </summary>
    public override readonly bool Equals(object? obj) => obj is RotRect other && Equals(in other);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Equals(in RotRect rr) => Rect.Equals(in rr.Rect) && Rotation.Equals(rr.Rotation);

    /// <summary>
    /// The IEquatable form forwards to the in overload, so both paths give the same answer.
    /// </summary>
    readonly bool IEquatable<RotRect>.Equals(RotRect other) => Equals(in other);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override readonly int GetHashCode()
    {
        // Feeds the two fields compared by Equals into the 17 and 23 scheme, in the same order;
        // the products wrap on overflow in the default unchecked context.
        int hash = 17;
        hash = hash * 23 + Rect.GetHashCode();
        hash = hash * 23 + Rotation.GetHashCode();
        return hash;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(in RotRect a, in RotRect b) => a.Rect == b.Rect && a.Rotation == b.Rotation;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(in RotRect a, in RotRect b) => !(a == b);
    #endregion

    #region Transformation
    /// <summary>
    /// Turns the pivot about point and adds the same angle to the rotation.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly RotRect RotateAround(in Vector2 point, float radians)
    {
        // Only the pivot travels round point; the size is kept and the angle added, so the rect
        // turns as one piece. Turning about its own Location leaves the pivot where it is and only
        // adds to Rotation.
        var loc = Rect.Location.RotateAround(in point, radians);
        var size = Rect.Size;
        return new RotRect(in loc, in size, Rotation + radians);
    }

    // Each of these carries a shape into the rect's frame: turned by -Rotation about Location.
    private readonly Vector2 ToLocal(in Vector2 p) => p.RotateAround(Rect.Location, -(float)Rotation);
    private readonly Segment ToLocal(in Segment s) => s.RotateAround(Rect.Location, -(float)Rotation);
    private readonly Ray ToLocal(in Ray r) => r.RotateAround(Rect.Location, -(float)Rotation);
    private readonly Line ToLocal(in Line l) => l.RotateAround(Rect.Location, -(float)Rotation);
    private readonly Circle ToLocal(in Circle c) => c.RotateAround(Rect.Location, -(float)Rotation);
    private readonly Sector ToLocal(in Sector s) => s.RotateAround(Rect.Location, -(float)Rotation);
    /// <summary>
    /// An axis-aligned rect is tilted once carried into this frame, so the result is a RotRect.
    /// </summary>
    private readonly RotRect ToLocal(in Rect r) => r.RotateAround(Rect.Location, -(float)Rotation);
    /// <summary>
    /// The other rect ends up with its own turn minus this one's, so the Rect method sees only the
    /// angle between the two.
    /// </summary>
    private readonly RotRect ToLocal(in RotRect rr) => rr.RotateAround(Rect.Location, -(float)Rotation);

    // A segment found in the rect's frame is turned back into the world.
    private readonly Segment? ToWorld(Segment? s) => s?.RotateAround(Rect.Location, (float)Rotation);
    #endregion

    #region Contains
    /// <summary>
    /// Interface-typed queries pass this and the shape on to GeometryHelpers.
    /// </summary>
    public readonly bool Contains(in IShape s) => GeometryHelpers.Contains(this, s);
    bool IShapeMethods<I2DShape>.Contains(in I2DShape s) => GeometryHelpers.Contains(this, s);
    bool IShapeMethods<IBounded2DShape>.Contains(in IBounded2DShape s) => GeometryHelpers.Contains(this, s);

    /// <summary>
    /// Example with the pivot at (0, 0), size 10 by 2 and a quarter turn: the world point (-1, 5),
    /// turned back a quarter turn, lands on (5, 1), inside the unturned rect, so it is contained.
    /// </summary>
    public readonly bool Contains(in Vector2 point) => Rotation == Direction.Zero ? Rect.Contains(in point) : Rect.Contains(ToLocal(in point));
    public readonly bool Contains(in Segment segment) => Rotation == Direction.Zero ? Rect.Contains(in segment) : Rect.Contains(ToLocal(in segment));
    public readonly bool Contains(in Circle circle) => Rotation == Direction.Zero ? Rect.Contains(in circle) : Rect.Contains(ToLocal(in circle));
    public readonly bool Contains(in Sector sector) => Rotation == Direction.Zero ? Rect.Contains(in sector) : Rect.Contains(ToLocal(in sector));
    public readonly bool Contains(in Rect rect) => Rotation == Direction.Zero ? Rect.Contains(in rect) : Rect.Contains(ToLocal(in rect));
    /// <summary>
    /// No zero-rotation shortcut: even an unturned rect must carry the other rect's own turn into
    /// its frame.
    /// </summary>
    public readonly bool Contains(in RotRect rr) => Rect.Contains(ToLocal(in rr));

    /// <summary>
    /// Lines and rays are unbounded, so a finite rect never contains them.
    /// </summary>
    readonly bool IShapeMethods<Line>.Contains(in Line line) => false;
    readonly bool IShapeMethods<Ray>.Contains(in Ray ray) => false;
    #endregion

    #region ContainedBy
    readonly bool IShapeMethods<IShape>.ContainedBy(in IShape s) => GeometryHelpers.ContainedBy(this, s);
    bool IShapeMethods<I2DShape>.ContainedBy(in I2DShape s) => GeometryHelpers.ContainedBy(this, s);
    bool IShapeMethods<IBounded2DShape>.ContainedBy(in IBounded2DShape s) => GeometryHelpers.ContainedBy(this, s);
    /// <summary>
    /// Each ContainedBy flips the question to the other shape's Contains with this rect, so that
    /// logic lives with the containing type.
    /// </summary>
    readonly bool IShapeMethods<Circle>.ContainedBy(in Circle circle) => circle.Contains(in this);
    readonly bool IShapeMethods<Line>.ContainedBy(in Line line) => line.Contains(in this);
    readonly bool IShapeMethods<Ray>.ContainedBy(in Ray ray) => ray.Contains(in this);
    readonly bool IShapeMethods<Rect>.ContainedBy(in Rect rect) => rect.Contains(in this);
    readonly bool IShapeMethods<RotRect>.ContainedBy(in RotRect rr) => rr.Contains(in this);
    readonly bool IShapeMethods<Sector>.ContainedBy(in Sector sector) => sector.Contains(in this);
    readonly bool IShapeMethods<Segment>.ContainedBy(in Segment segment) => segment.Contains(in this);
    /// <summary>
    /// Only a rect shrunk to that very point fits inside a point.
    /// </summary>
    readonly bool IShapeMethods<Vector2>.ContainedBy(in Vector2 point) => Rect.Width == 0f && Rect.Height == 0f && Rect.Location.Equals(in point);
    #endregion

    #region IntersectsWith
    public readonly bool IntersectsWith(in IShape s) => GeometryHelpers.IntersectsWith(this, s);
    bool IShapeMethods<I2DShape>.IntersectsWith(in I2DShape s) => GeometryHelpers.IntersectsWith(this, s);
    bool IShapeMethods<IBounded2DShape>.IntersectsWith(in IBounded2DShape s) => GeometryHelpers.IntersectsWith(this, s);

    public readonly bool IntersectsWith(in Segment segment) => Rotation == Direction.Zero ? Rect.IntersectsWith(in segment) : Rect.IntersectsWith(ToLocal(in segment));
    public readonly bool IntersectsWith(in Ray ray) => Rotation == Direction.Zero ? Rect.IntersectsWith(in ray) : Rect.IntersectsWith(ToLocal(in ray));
    public readonly bool IntersectsWith(in Line line) => Rotation == Direction.Zero ? Rect.IntersectsWith(in line) : Rect.IntersectsWith(ToLocal(in line));
    public readonly bool IntersectsWith(in Circle circle) => Rotation == Direction.Zero ? Rect.IntersectsWith(in circle) : Rect.IntersectsWith(ToLocal(in circle));
    public readonly bool IntersectsWith(in Sector sector) => Rotation == Direction.Zero ? Rect.IntersectsWith(in sector) : Rect.IntersectsWith(ToLocal(in sector));
    public readonly bool IntersectsWith(in Rect rect) => Rotation == Direction.Zero ? Rect.IntersectsWith(in rect) : Rect.IntersectsWith(ToLocal(in rect));
    /// <summary>
    /// As with Contains, the other rect is always carried over so that its own turn is kept.
    /// </summary>
    public readonly bool IntersectsWith(in RotRect rr) => Rect.IntersectsWith(ToLocal(in rr));
    /// <summary>
    /// A point meets an area only by lying in it, so this is the Contains test.
    /// </summary>
    readonly bool IShapeMethods<Vector2>.IntersectsWith(in Vector2 point) => Contains(in point);
    #endregion

    #region FindIntersection
    public readonly IShape? FindIntersection(in IShape s) => GeometryHelpers.FindIntersection(this, s);
    IShape? IShapeMethods<I2DShape>.FindIntersection(in I2DShape s) => GeometryHelpers.FindIntersection(this, s);
    IShape? IShapeMethods<IBounded2DShape>.FindIntersection(in IBounded2DShape s) => GeometryHelpers.FindIntersection(this, s);

    /// <summary>
    /// The part of the segment, ray or line inside the rect, clipped in the rect's frame and turned
    /// back; null when they miss.
    /// </summary>
    public readonly Segment? FindIntersection(in Segment segment) => Rotation == Direction.Zero ? Rect.FindIntersection(in segment) : ToWorld(Rect.FindIntersection(ToLocal(in segment)));
    /// <summary>
    /// Rays and lines are clipped the same way; whatever lies inside a finite rect is a segment.
    /// </summary>
    public readonly Segment? FindIntersection(in Ray ray) => Rotation == Direction.Zero ? Rect.FindIntersection(in ray) : ToWorld(Rect.FindIntersection(ToLocal(in ray)));
    public readonly Segment? FindIntersection(in Line line) => Rotation == Direction.Zero ? Rect.FindIntersection(in line) : ToWorld(Rect.FindIntersection(ToLocal(in line)));
    /// <summary>
    /// The typed result is boxed to IShape, and a miss stays null.
    /// </summary>
    readonly IShape? IShapeMethods<Segment>.FindIntersection(in Segment s) => FindIntersection(in s);
    readonly IShape? IShapeMethods<Ray>.FindIntersection(in Ray s) => FindIntersection(in s);
    readonly IShape? IShapeMethods<Line>.FindIntersection(in Line s) => FindIntersection(in s);
    /// <summary>
    /// The only thing a point can share with the rect is the point itself.
    /// </summary>
    readonly IShape? IShapeMethods<Vector2>.FindIntersection(in Vector2 point) => Contains(in point) ? point : null;

    /// <summary>
    /// As with <see cref="Geometry.Rect"/>, area intersections are not produced, and these throw.
    /// </summary>
    readonly IShape? IShapeMethods<Circle>.FindIntersection(in Circle s) => throw new NotSupportedException();
    readonly IShape? IShapeMethods<Rect>.FindIntersection(in Rect s) => throw new NotSupportedException();
    readonly IShape? IShapeMethods<RotRect>.FindIntersection(in RotRect s) => throw new NotSupportedException();
    readonly IShape? IShapeMethods<Sector>.FindIntersection(in Sector s) => throw new NotSupportedException();
    #endregion

    #region Distance
    // Turning both shapes about the same point keeps every distance, so the rect's frame gives
    // the answer directly.
    public readonly float DistanceTo(in IShape s) => GeometryHelpers.DistanceTo(this, s);
    float IShapeMethods<I2DShape>.DistanceTo(in I2DShape s) => GeometryHelpers.DistanceTo(this, s);
    float IShapeMethods<IBounded2DShape>.DistanceTo(in IBounded2DShape s) => GeometryHelpers.DistanceTo(this, s);
    public readonly float DistanceSquaredTo(in IShape s) => GeometryHelpers.DistanceSquaredTo(this, s);
    float IShapeMethods<I2DShape>.DistanceSquaredTo(in I2DShape s) => GeometryHelpers.DistanceSquaredTo(this, s);
    float IShapeMethods<IBounded2DShape>.DistanceSquaredTo(in IBounded2DShape s) => GeometryHelpers.DistanceSquaredTo(this, s);

    /// <summary>
    /// Distances always go through ToLocal, even at zero rotation. For the example rect, the world
    /// point (-3, 5) maps to (5, 3), one unit below the bottom edge, so the distance is 1.
    /// </summary>
    public readonly float DistanceTo(in Vector2 point) => Rect.DistanceTo(ToLocal(in point));
    public readonly float DistanceSquaredTo(in Vector2 point) => Rect.DistanceSquaredTo(ToLocal(in point));
    public readonly float DistanceTo(in Segment segment) => Rect.DistanceTo(ToLocal(in segment));
    public readonly float DistanceSquaredTo(in Segment segment) => Rect.DistanceSquaredTo(ToLocal(in segment));
    public readonly float DistanceTo(in Ray ray) => Rect.DistanceTo(ToLocal(in ray));
    public readonly float DistanceSquaredTo(in Ray ray) => Rect.DistanceSquaredTo(ToLocal(in ray));
    public readonly float DistanceTo(in Line line) => Rect.DistanceTo(ToLocal(in line));
    public readonly float DistanceSquaredTo(in Line line) => Rect.DistanceSquaredTo(ToLocal(in line));
    public readonly float DistanceTo(in Circle circle) => Rect.DistanceTo(ToLocal(in circle));
    public readonly float DistanceSquaredTo(in Circle circle) => Rect.DistanceSquaredTo(ToLocal(in circle));
    public readonly float DistanceTo(in Sector sector) => Rect.DistanceTo(ToLocal(in sector));
    public readonly float DistanceSquaredTo(in Sector sector) => Rect.DistanceSquaredTo(ToLocal(in sector));
    public readonly float DistanceTo(in Rect rect) => Rect.DistanceTo(ToLocal(in rect));
    public readonly float DistanceSquaredTo(in Rect rect) => Rect.DistanceSquaredTo(ToLocal(in rect));
    public readonly float DistanceTo(in RotRect rr) => Rect.DistanceTo(ToLocal(in rr));
    public readonly float DistanceSquaredTo(in RotRect rr) => Rect.DistanceSquaredTo(ToLocal(in rr));
    #endregion

    #region Left/right/etc.
    // A rect lies wholly on one side exactly when its bounding rect does.
    public readonly bool IsLeftOf(float x) => BoundingRect.IsLeftOf(x);
    /// <summary>
    /// Each call rebuilds BoundingRect, which means four corner rotations when the rect is turned.
    /// </summary>
    public readonly bool IsRightOf(float x) => BoundingRect.IsRightOf(x);
    public readonly bool IsAbove(float y) => BoundingRect.IsAbove(y);
    public readonly bool IsBelow(float y) => BoundingRect.IsBelow(y);
    #endregion

    #region Strings
    /// <summary>
    /// Doubled braces are literal, so the text reads {Rect=..., Rotation=...}, with each part taken
    /// from its own ToString.
    /// </summary>
    public override readonly string ToString() => $"{{Rect={Rect}, Rotation={Rotation}}}";
    #endregion
}
