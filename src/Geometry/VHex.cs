/*
 * Stores a hex-grid cell as two integer axial coordinates, Q and R, and derives the third cube
 * coordinate on demand so that the three cube values always sum to zero. Distance, neighbour,
 * range, line and rotation queries all work in cube space and build new values through the
 * constructor and the + operator. Conversions to and from offset grids, to and from continuous
 * points, and to corner and edge geometry let callers move between cells and drawing space, with
 * rounding from floats funnelled through RoundFromFloats. The rest of the file covers equality,
 * ordering, formatting, an inline editor and text, binary and bit serializers that all read and
 * write Q then R.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;

/// <summary>
/// Standard axial coordinates for hexagon tiles, as defined at https://www.redblobgames.com/grids/hexagons/#coordinates.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public struct VHex : IEquatable<VHex>, IComparable, IComparable<VHex>, IEditable, IFormattable,
    IObjectTextSerializable, IBinarySerializable, IObjectBitsSerializable,
    IObjectTextContentDeserializable, IBinaryContentDeserializable, IObjectBitsContentDeserializable
{
    /// <summary>
    /// Left uninitialised, so it is the default (0,0) cell.
    /// </summary>
    public static VHex Zero;
    /// <summary>
    /// The six unit offsets, each at distance 1 from Zero, listed in the same order that
    /// GetAtDirection, GetNeighbors and Rotate step through.
    /// </summary>
    public static VHex
        SE = new(1, 0),
        S = new(0, 1),
        SW = new(-1, 1),
        NW = new(-1, 0),
        N = new(0, -1),
        NE = new(1, -1);

    /// <summary>
    /// The default offset type to use when serializing/deserializing hexes to
    /// 2D offset coordinate format.<br/>
    /// Defaults to <see cref="HexOffsetType.Odd"/>.
    /// </summary>
    public static HexOffsetType DefaultOffsetType { get; set; } = HexOffsetType.Odd;

    /// <summary>
    /// Q is x in cube coordinates.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash]
    public int Q;

    /// <summary>
    /// R is z in cube coordinates.
    /// </summary>
    [Serialize(InheritMember = true)]
    [PortableHash]
    public int R;

    /// <summary>
    /// The x-coordinate in cube coordinate format.
    /// </summary>
    public readonly int CubeX
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Q;
    }

    /// <summary>
    /// The y-coordinate in cube coordinate format.
    /// </summary>
    public readonly int CubeY
    {
        // Derived from the constraint x + y + z = 0, so it is never stored or serialized; for
        // example (2,-1) gives y = -1.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => -Q - R;
    }

    /// <summary>
    /// The z-coordinate in cube coordinate format (...also R).
    /// </summary>
    public readonly int CubeZ
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => R;
    }


    /// <summary>
    /// Any pair of ints is a valid cell, because the third cube coordinate is always computed
    /// rather than checked.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VHex(int q, int r)
    {
        Q = q;
        R = r;
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly void Deconstruct(out int q, out int r)
    {
        q = Q;
        r = R;
    }

    /// <summary>
    /// Yields cube coordinates in x, y, z order, matching the three-int tuple conversion further
    /// down.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly void Deconstruct(out int cubeX, out int cubeY, out int cubeZ)
    {
        cubeX = CubeX;
        cubeY = CubeY;
        cubeZ = CubeZ;
    }


    /// <summary>
    /// A null or non-VHex argument fails the pattern match and returns false.
    /// </summary>
    public override readonly bool Equals(object? obj)
    {
        return obj is VHex hc && Equals(in hc);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool Equals(in VHex hc)
    {
        return this.Q.Equals(hc.Q) && this.R.Equals(hc.R);
    }

    bool IEquatable<VHex>.Equals(VHex other)
    {
        return this.Equals(in other);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override readonly int GetHashCode()
    {
        return HashCode.Combine(this.Q, this.R);
    }


    /// <summary>
    /// Unboxing throws if obj is null or not a VHex, so mixed-type collections cannot be sorted
    /// through this path.
    /// </summary>
    readonly int IComparable.CompareTo(object? obj)
    {
        VHex other = (VHex) obj!;
        return this.CompareTo(in other);
    }

    /// <summary>
    /// Orders by Q first and uses R only to break ties, so (0,5) sorts before (1,-5).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int CompareTo(in VHex hc)
    {
        int cmp;
        if ((cmp = this.Q.CompareTo(hc.Q)) != 0) return cmp;
        if ((cmp = this.R.CompareTo(hc.R)) != 0) return cmp;

        return 0;
    }

    int IComparable<VHex>.CompareTo(VHex other)
    {
        return this.CompareTo(in other);
    }


    /// <summary>
    /// This form has no space after the comma, while the three formatting overloads below insert
    /// one.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly override string ToString()
    {
        return $"({Q},{R})";
    }

    public readonly string ToString(string? format)
    {
        return "(" + Q.ToString(format) + ", " + R.ToString(format) + ")";
    }

    public readonly string ToString(IFormatProvider? provider)
    {
        return "(" + Q.ToString(provider) + ", " + R.ToString(provider) + ")";
    }

    public readonly string ToString(string? format, IFormatProvider? provider)
    {
        return "(" + Q.ToString(format, provider) + ", " + R.ToString(format, provider) + ")";
    }


    /// <summary>
    /// The number of steps of cost 1 that it would require to travel from one end to the other.<br/>
    /// See also: <a href="https://en.wikipedia.org/wiki/Taxicab_geometry">https://en.wikipedia.org/wiki/Taxicab_geometry</a>
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly int DistanceTo(in VHex hc)
    {
        // Each step between neighbours changes two cube coordinates by 1, so half the summed
        // differences is the step count. For example, (0,0) to (2,-1) has cube differences 2, 1
        // and 1, which sum to 4 and give 2.
        return (Mathx.Abs(this.CubeX - hc.CubeX) + Mathx.Abs(this.CubeY - hc.CubeY) + Mathx.Abs(this.CubeZ - hc.CubeZ)) / 2;
    }

    /// <summary>
    /// Returns whether two hexes are right next to each other.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly bool IsNeighborOf(in VHex hc)
    {
        // A cell is not its own neighbour, because that distance is 0.
        return this.DistanceTo(in hc) == 1;
    }

    /// <summary>
    /// Returns the adjacent <see cref="VHex"/> in a single direction, one of the SE to NE offsets
    /// above.
    /// </summary>
    public readonly VHex GetAtDirection(VHexDirection direction)
    {
        // Treats VHexDirection as flags, so a combined value such as All, or no flag at all,
        // reaches the throwing arm.
        return direction switch
        {
            VHexDirection.SE => this + SE,
            VHexDirection.S => this + S,
            VHexDirection.SW => this + SW,
            VHexDirection.NW => this + NW,
            VHexDirection.N => this + N,
            VHexDirection.NE => this + NE,
            _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, "A single direction is required."),
        };
    }


    /// <summary>
    /// Returns <see cref="VHex"/>s adjacent to this one, based on which neighbors are set on <paramref name="neighbors"/>.
    /// </summary>
    public readonly IEnumerable<VHex> GetNeighbors(VHexDirection neighbors = VHexDirection.All)
    {
        // Each set flag is tested on its own, so the output follows the fixed SE, S, SW, NW, N, NE
        // order whatever order the caller combines them in. Unset flags are skipped, and None
        // yields nothing.
        if ((neighbors & VHexDirection.SE) != 0)
        {
            var neighbor = this.GetAtDirection(VHexDirection.SE);
            yield return neighbor;
        }
        if ((neighbors & VHexDirection.S) != 0)
        {
            var neighbor = this.GetAtDirection(VHexDirection.S);
            yield return neighbor;
        }
        if ((neighbors & VHexDirection.SW) != 0)
        {
            var neighbor = this.GetAtDirection(VHexDirection.SW);
            yield return neighbor;
        }
        if ((neighbors & VHexDirection.NW) != 0)
        {
            var neighbor = this.GetAtDirection(VHexDirection.NW);
            yield return neighbor;
        }
        if ((neighbors & VHexDirection.N) != 0)
        {
            var neighbor = this.GetAtDirection(VHexDirection.N);
            yield return neighbor;
        }
        if ((neighbors & VHexDirection.NE) != 0)
        {
            var neighbor = this.GetAtDirection(VHexDirection.NE);
            yield return neighbor;
        }
    }

    /// <summary>
    /// Yields every cell whose distance from this one lies between min and max inclusive. As an
    /// iterator, its argument checks throw only when enumeration starts, not at the call.
    /// </summary>
    public readonly IEnumerable<VHex> GetInRange(int min, int max)
    {
        if (min < 0) throw new ArgumentOutOfRangeException(nameof(min));
        if (max < 0) throw new ArgumentOutOfRangeException(nameof(max));

        // When min is 0 nothing needs excluding, so the simpler loop below is used.
        if (min > 0)
        {
            // Exclude innermost circle
            for (int dq = -max; dq <= max; dq++)
            {
                // The bounds on dr keep the third offset inside [-max, max], so the two loops
                // sweep a hexagon of 3*max*(max+1)+1 cells, for example 7 when max is 1.
                for (int dr = Mathx.Max(-max, -dq - max); dr <= Mathx.Min(max, -dq + max); dr++)
                {
                    int ds = -dq - dr;
                    // A cell's distance is the largest of its three absolute cube offsets, so
                    // skipping cases where all three are below min removes exactly the cells
                    // closer than min. With min and max both 1, only the centre is skipped and the
                    // six neighbours are yielded.
                    if (Mathx.Abs(dq) < min && Mathx.Abs(dr) < min && Mathx.Abs(ds) < min)
                    {
                        continue;
                    }
                    // ds runs over the same symmetric range as dr, so using it as the R offset
                    // gives the same set of cells, only visited in reverse order within each dq.
                    yield return new VHex(this.Q + dq, this.R + ds);
                }
            }
        }
        else
        {
            for (int dq = -max; dq <= max; dq++)
            {
                for (int dr = Mathx.Max(-max, -dq - max); dr <= Mathx.Min(max, -dq + max); dr++)
                {
                    int ds = -dq - dr;
                    yield return new VHex(this.Q + dq, this.R + ds);
                }
            }
        }
    }

    /// <summary>
    /// No argument check here: a negative max leaves the outer loop empty and yields nothing.
    /// </summary>
    public readonly IEnumerable<VHex> GetInRange(int max)
    {
        for (int dq = -max; dq <= max; dq++)
        {
            for (int dr = Mathx.Max(-max, -dq - max); dr <= Mathx.Min(max, -dq + max); dr++)
            {
                int ds = -dq - dr;
                yield return new VHex(this.Q + dq, this.R + ds);
            }
        }
    }


    /// <summary>
    /// Samples N+1 evenly spaced points along the cube-space line and rounds each one to a cell,
    /// where N is the hex distance, so consecutive yielded cells are neighbours.
    /// </summary>
    public readonly IEnumerable<VHex> GetStraightPathTo(VHex hex, bool includeStart = false, bool includeEnd = true)
    {
        int N = this.DistanceTo(hex);
        // When both ends coincide only includeStart matters, and includeEnd is ignored.
        if (N == 0)
        {
            if (includeStart)
                yield return new VHex(this.Q, this.R);
        }
        else
        {
            // Only cube x and z are interpolated, because RoundFromFloats rebuilds y from them.
            var start = new IntVector2(this.CubeX, this.CubeZ);
            var end = new IntVector2(hex.CubeX, hex.CubeZ);
            for (int i = 0; i <= N; i++)
            {
                if (i == 0 && !includeStart) continue;
                if (i == N && !includeEnd) continue;
                // Worked case: (0,0) to (2,0) has N = 2, and step i = 1 lerps to (1,0), which
                // rounds to (1,0).
                yield return RoundFromFloats(Mathx.Lerp((float) start.X, (float) end.X, (float) i / N), Mathx.Lerp((float) start.Y, (float) end.Y, (float) i / N));
            }
        }
    }


    /// <summary>
    /// Rotates a hex 0-6 times, at 60 degree intervals, handling out-of-bounds wrapping.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly VHex Rotate(int rotations)
    {
        // Brings any int, including negatives or values of 6 and above, into 0..5 before the
        // switch.
        rotations = Mathx.Wrap(rotations, 0, 6 - 1);

        // Each step moves a cell one position around the centre in SE, S, SW, NW, N, NE order. For
        // example, SE (1,0) has cube values (1,-1,0) and becomes (0,1), which is S, after one
        // rotation. The throwing arm is reached only if the wrap returns a value outside 0..5.
        return rotations switch
        {
            0 => this,
            1 => new VHex(-this.CubeZ, -this.CubeY),
            2 => new VHex(this.CubeY, this.CubeX),
            3 => new VHex(-this.CubeX, -this.CubeZ),
            4 => new VHex(this.CubeZ, this.CubeY),
            5 => new VHex(-this.CubeY, -this.CubeX),
            _ => throw new Exception("Internal error."),
        };
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly IntVector2 ToOffset(HexOffsetType? offsetType = null)
    {
        var realType = offsetType ?? VHex.DefaultOffsetType;
        // Column equals Q, and the row adds half of Q rounded so that odd or even columns shift by
        // half a row. The arithmetic right shift floors, so negative columns work too; for
        // example, Odd with Q = 3 adds (3-1)>>1 = 1, and Q = -1 adds -1.
        return realType switch
        {
            HexOffsetType.Odd => new IntVector2(this.CubeX, this.CubeZ + ((this.CubeX - (this.CubeX & 1)) >> 1)),
            HexOffsetType.Even => new IntVector2(this.CubeX, this.CubeZ + ((this.CubeX + (this.CubeX & 1)) >> 1)),
            _ => throw new ArgumentOutOfRangeException(nameof(offsetType), realType, null),
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly Vector2 ToPoint()
    {
        // Flat-topped layout with corner radius 0.5: columns sit 0.75 apart horizontally, and each
        // step in R moves √3/2 vertically.
        return new Vector2(0.75f * (float) this.Q, (float) (Math.Sqrt(3) / 2) * (0.5f * (float) this.Q + (float) this.R));
    }


    public readonly IEnumerable<Vector2> GetCorners()
    {
        var center = this.ToPoint();

        for (int i = 0; i < 6; i++)
        {
            // Flat-topped cells: corner angles are 0, 60, …, 300 degrees, half a unit around
            // ToPoint(), where neighbouring centres lie √3/2 apart.
            double angle_deg = 60.0 * i;
            double angle_rad = Math.PI / 180 * angle_deg;
            yield return new Vector2(center.X + 0.5f * (float) Math.Cos(angle_rad), center.Y + 0.5f * (float) Math.Sin(angle_rad));
        }
    }

    /// <summary>
    /// Builds six edges by walking two enumerators over the corners, the second one a step ahead,
    /// then closes the loop from the last corner back to the first.
    /// </summary>
    public readonly IEnumerable<Segment> GetEdges()
    {
        var corners = this.GetCorners();
        var first = corners.GetEnumerator();
        first.MoveNext();
        var start = first.Current;

        // GetEnumerator on the iterator starts a fresh pass, so the corners are computed once per
        // enumerator.
        var second = corners.GetEnumerator();
        second.MoveNext();

        while ((second.MoveNext()))
        {
            yield return new Segment(first.Current, second.Current);
            first.MoveNext();
        }

        // After the loop, first rests on the sixth corner, so this segment is the closing edge.
        yield return new Segment(first.Current, start);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static VHex FromOffset(in IntVector2 offsetCoord, HexOffsetType? offsetType = null)
    {
        var realType = offsetType ?? VHex.DefaultOffsetType;
        // Exact inverse of ToOffset for the same offset type, subtracting the same half-column
        // shift from the row.
        return realType switch
        {
            HexOffsetType.Odd => new VHex(offsetCoord.X, offsetCoord.Y - ((offsetCoord.X - (offsetCoord.X & 1)) >> 1)),
            HexOffsetType.Even => new VHex(offsetCoord.X, offsetCoord.Y - ((offsetCoord.X + (offsetCoord.X & 1)) >> 1)),
            _ => throw new ArgumentOutOfRangeException(nameof(offsetType), realType, null),
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static VHex FromPoint(in Vector2 point)
    {
        // Algebraic inverse of ToPoint: q = x·4/3, and r = 2·(y/√3 − x/3), because y/√3 equals q/4
        // + r/2.
        float q = point.X * (4.0f / 3.0f);
        float r = (point.Y * (float) (1.0 / Math.Sqrt(3)) - point.X / 3.0f) * 2.0f;
        return RoundFromFloats(q, r);
    }

    /// <summary>
    /// Rounds each cube component independently, then restores x + y + z = 0 by recomputing
    /// whichever component moved most during rounding.
    /// </summary>
    public static VHex RoundFromFloats(float q, float r)
    {
        float x = q;
        float z = r;
        float y = -x - z;

        float rx = Mathx.Round(x);
        float ry = Mathx.Round(y);
        float rz = Mathx.Round(z);

        float dx = Mathx.Abs(rx - x);
        float dy = Mathx.Abs(ry - y);
        float dz = Mathx.Abs(rz - z);

        // Example: q = 0.4 and r = 0.4 give y = -0.8, which rounds to x 0, y -1 and z 0 with
        // errors 0.4, 0.2 and 0.4. dx is not strictly larger than dz, so z is recomputed as 1,
        // giving (0,1).
        if (dx > dy && dx > dz) rx = -ry - rz;
        else if (dz > dy) rz = -rx - ry;

        // When y had the largest error it is simply dropped here, since only x and z are returned.
        return new VHex((int) rx, (int) rz);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(in VHex left, in VHex right)
    {
        return left.Q == right.Q && left.R == right.R;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(in VHex left, in VHex right)
    {
        return left.Q != right.Q || left.R != right.R;
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static VHex operator -(in VHex hex)
    {
        return new VHex(-hex.Q, -hex.R);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static VHex operator +(in VHex left, in VHex right)
    {
        return new VHex(left.Q + right.Q, left.R + right.R);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static VHex operator -(in VHex left, in VHex right)
    {
        return new VHex(left.Q - right.Q, left.R - right.R);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static VHex operator *(in VHex hc, int factor)
    {
        return new VHex(hc.Q * factor, hc.R * factor);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static VHex operator *(int factor, in VHex hc)
    {
        return new VHex(hc.Q * factor, hc.R * factor);
    }

    /// <summary>
    /// Copies Q and R across unchanged, with no conversion between the two coordinate types.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator VHex(in HHex hex)
    {
        return new VHex(hex.Q, hex.R);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator (int, int)(in VHex hex)
    {
        return (hex.Q, hex.R);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator VHex(in (int, int) tuple)
    {
        return new VHex(tuple.Item1, tuple.Item2);
    }

    /// <summary>
    /// Produces cube x, y and z, whereas the two-int conversion above produces axial Q and R.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator (int, int, int)(in VHex hex)
    {
        return (hex.CubeX, hex.CubeY, hex.CubeZ);
    }

    #region Editor
    EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string? curPath, EditorFlags flags)
    {
        return EditorFormFactor.Inline;
    }
    
    /// <summary>
    /// Shows Q and R side by side at half width each, with edits written through ref into this
    /// value's fields. The struct itself is returned, so any edits travel back in the return value.
    /// </summary>
    object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string? curPath, EditorFlags flags)
    {
        using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0), flags.ReadOnly()))
        {
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0)))
            {
                gui.Label("Q:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                gui.Int32EditField(ref Q);
            }
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0)))
            {
                gui.Label("R:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                gui.Int32EditField(ref R);
            }
        }
        return this;
    }
    #endregion

    #region Serialization
    void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // A list node receives positional entries "0" and "1", which ReadContentFrom reads back by
        // index. Other nodes go through reflective writing of the fields marked Serialize.
        if (node is OTListNode)
        {
            s.WriteToPath(node, "0", this.Q, member: member);
            s.WriteToPath(node, "1", this.R, member: member);
        }
        else
        {
            s.ReflectiveWrite(node, this, null, member);
        }
    }

    void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // Writes exactly eight bytes as two Int32 values, Q then R, which the binary reader must
        // consume in the same order.
        writer.Write(this.Q);
        writer.Write(this.R);
    }

    void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker, MemberInfo? member)
    {
        using (var writer = node.GetDataWriter())
        {
            writer.Write(this.Q);
            writer.Write(this.R);
        }
    }
    #endregion

    #region Deserialization
    void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // Accepts either a named group with keys "Q" and "R" or a list holding Q at index 0 and R
        // at index 1. Any other node kind throws.
        if (source is OTGroupNode group)
        {
            this.Q = s.Read<int>(group["Q"], member: member);
            this.R = s.Read<int>(group["R"], member: member);
        }
        else if (source is OTListNode list)
        {
            this.Q = s.Read<int>(list[0], member: member);
            this.R = s.Read<int>(list[1], member: member);
        }
        else throw new DeserializeException("Unable to deserialize an XHex from ObjectText node at path \"" + source.PathWithFile + "\".");
    }

    void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        // Reads Q then R, mirroring the binary WriteTo order.
        this.Q = source.ReadInt32();
        this.R = source.ReadInt32();
    }

    void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker? progressTracker, MemberInfo? member)
    {
        using (var reader = source.GetDataReader())
        {
            this.Q = reader.ReadInt32();
            this.R = reader.ReadInt32();
        }
    }
    #endregion
}
