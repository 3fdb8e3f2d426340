/*
 * Represents a cell of a hexagonal grid by two stored integers, Q and R, and derives a third cube
 * coordinate so that the three sum to zero. Distance, range, line and rotation work in these cube
 * coordinates. Conversions map cells to offset columns and rows, and to centre points of
 * pointy-topped cells; points map back through RoundFromFloats. Offset conversion falls back to
 * the shared static DefaultOffsetType when no type is passed. The struct also writes and reads
 * itself for three serializers and draws an inline editor for both fields.
 */
using System;
using Ixmeno.Developer.Editing;
using Ixmeno.Gui;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Serialization.Binary;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ixmeno.Geometry;

/// <summary>
/// A hexagonal struct.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
public unsafe struct HHex : IEquatable<HHex>, IComparable, IComparable<HHex>, IEditable, IFormattable,
	IObjectTextSerializable, IBinarySerializable, IObjectBitsSerializable,
	IObjectTextContentDeserializable, IBinaryContentDeserializable, IObjectBitsContentDeserializable
{
	/// <summary>
	/// The origin cell, (0, 0), the same value as default(HHex).
	/// </summary>
	static public HHex Zero = new();

	/// <summary>
	/// Q and R are the struct's only stored state; the cube, offset and point forms are all
	/// computed from them.
	/// </summary>
	[Serialize(InheritMember = true), PortableHash]
	public int Q;
	[Serialize(InheritMember = true), PortableHash]
	public int R;

	/// <summary>
	/// Returns the cube-x of the hex.  X + Y + Z = 0.
	/// </summary>
	public readonly int CubeX
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => Q;
	}

	/// <summary>
	/// Returns the cube-y of the hex.  X + Y + Z = 0.
	/// </summary>
	public readonly int CubeY
	{
		// Derived so the three cube coordinates sum to zero: for Q = 2, R = -1 this gives -1.
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => -Q - R;
	}

	/// <summary>
	/// Returns the cube-z of the hex.  X + Y + Z = 0.
	/// </summary>
	public readonly int CubeZ
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => R;
	}

	/// <summary>
	/// No range check, so any pair of ints is accepted as a cell.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public HHex(int q, int r)
	{
		Q = q;
		R = r;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public void Deconstruct(out int q, out int r)
	{
		q = Q;
		r = R;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public void Deconstruct(out int cubeX, out int cubeY, out int cubeZ)
	{
		cubeX = CubeX;
		cubeY = CubeY;
		cubeZ = CubeZ;
	}

	/// <summary>
	/// Only a boxed HHex can be equal; null or any other type gives false.
	/// </summary>
	readonly public override bool Equals(object obj)
	{
		if (obj is HHex hc)
			return Equals(in hc);
		else
			return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public bool Equals(in HHex hc) => Q.Equals(hc.Q) && R.Equals(hc.R);

	bool IEquatable<HHex>.Equals(HHex other) => Equals(in other);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public override int GetHashCode() => HashCode.Combine(Q, R);

	/// <summary>
	/// Unboxes without a type check, so a null or non-HHex argument throws from the cast rather
	/// than giving a sort order.
	/// </summary>
	readonly int System.IComparable.CompareTo(object obj) => CompareTo((HHex)obj);

	/// <summary>
	/// Orders by Q first and uses R only to break ties, so (0, 5) sorts before (1, -5).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public int CompareTo(in HHex hc)
	{
		int z = Q.CompareTo(hc.Q);
		if (z != 0) return z;
		return R.CompareTo(hc.R);
	}

	int IComparable<HHex>.CompareTo(HHex other) => CompareTo(in other);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public override string ToString() => $"({Q}, {R})";

	/// <summary>
	/// The format applies to each integer separately, while the parentheses and comma stay fixed.
	/// </summary>
	readonly public string ToString(string format) => $"({Q.ToString(format)}, {R.ToString(format)})";

	readonly public string ToString(IFormatProvider provider) => $"({Q.ToString(provider)}, {R.ToString(provider)})";
	readonly public string ToString(string format, IFormatProvider provider) => $"({Q.ToString(format, provider)}, {R.ToString(format, provider)})";


	/// <summary>
	/// Cube distance is half the sum of the absolute cube differences: from (0, 0) to (2, -1) the
	/// differences are -2, 1 and 1, giving 4 / 2 = 2 steps.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public int DistanceTo(in HHex hc)
	{
		int cx = CubeX - hc.CubeX;
		int cy = CubeY - hc.CubeY;
		int cz = CubeZ - hc.CubeZ;
		return (Mathx.Abs(cx) + Mathx.Abs(cy) + Mathx.Abs(cz)) / 2;
	}

	/// <summary>
	/// True only for the six adjacent cells; a cell is not its own neighbour, because its distance
	/// is 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public bool IsNeighborOf(in HHex hc) => DistanceTo(in hc) == 1;

	/// <summary>
	/// Gets the neighbouring cube in a single direction, one of the E to SE offsets below.
	/// </summary>
	readonly public HHex GetAtDirection(HHexDirection direction) => direction switch
	{
		HHexDirection.E => this + E,
		HHexDirection.NE => this + NE,
		HHexDirection.NW => this + NW,
		HHexDirection.W => this + W,
		HHexDirection.SW => this + SW,
		HHexDirection.SE => this + SE,
		_ => throw new ArgumentOutOfRangeException(nameof(direction), direction, "A single direction is required."),
	};

	/// <summary>
	/// Gets a sequence of cubes around this cube, in all specified directions.
	/// </summary>
	readonly public IEnumerable<HHex> GetNeighbors(HHexDirection neighbors = HHexDirection.All)
	{
		// Each set flag yields one neighbour, in the fixed order E, NE, NW, W, SW, SE, however the
		// flags were combined; with no flags set the sequence is empty.
		if ((neighbors & HHexDirection.E) != 0)
			yield return GetAtDirection(HHexDirection.E);
		if ((neighbors & HHexDirection.NE) != 0)
			yield return GetAtDirection(HHexDirection.NE);
		if ((neighbors & HHexDirection.NW) != 0)
			yield return GetAtDirection(HHexDirection.NW);
		if ((neighbors & HHexDirection.W) != 0)
			yield return GetAtDirection(HHexDirection.W);
		if ((neighbors & HHexDirection.SW) != 0)
			yield return GetAtDirection(HHexDirection.SW);
		if ((neighbors & HHexDirection.SE) != 0)
			yield return GetAtDirection(HHexDirection.SE);
	}

	/// <summary>
	/// Returns all cubes within a range. The range is the minimum conceivable range; there are larger ranges that may cross the actual limits of the range here.
	/// </summary>
	/// <param name="min">The minimum radius of hexes to obtain.</param>
	/// <param name="max">The maximum radius of hexes to obtain.</param>
	readonly public IEnumerable<HHex> GetInRange(int min, int max)
	{
		// Negative radii are rejected, but because this is an iterator the exception appears when
		// enumeration starts, not at the call.
		if (min < 0) throw new ArgumentOutOfRangeException(nameof(min));
		if (max < 0) throw new ArgumentOutOfRangeException(nameof(max));
		int x, y, z;
		// The offsets x and z run over the hexagon of radius max, with y = -x - z, so no offset
		// exceeds max in absolute value.
		for (x = -max; x <= max; ++x)
		{
			// A cell is skipped only when all three offsets are below min, that is, when its
			// distance is under min. For min = 1 and max = 1 the centre is dropped from the seven
			// candidates and six remain; a min above max yields nothing.
			if (min > 0)
			{
				for (z = Mathx.Max(-max, -x - max); z <= Mathx.Min(max, -x + max); z++)
				{
					y = -x - z;
					if (!(Mathx.Abs(x) < min && Mathx.Abs(z) < min && Mathx.Abs(y) < min))
						yield return new HHex(this.Q + x, this.R + y);
				}
			}
			else
			{
				// With min 0 nothing is excluded, so all 3·max·(max+1)+1 cells within max are
				// yielded, 7 for max = 1.
				for (z = Mathx.Max(-max, -x - max); z <= Mathx.Min(max, -x + max); z++)
				{
					y = -x - z;

					yield return new HHex(this.Q + x, this.R + y);

				}
			}
		}
	}

	/// <summary>
	/// Returns all cubes within a range. The range is the minimum conceivable range; there are larger ranges that may cross the actual limits of the range here.
	/// </summary>
	/// <param name="max">The maximum radius of hexes to obtain.</param>
	readonly public IEnumerable<HHex> GetInRange(int max)
	{
		// A negative max leaves the outer loop empty, so the sequence is empty instead of
		// throwing.
		for (int q = -max; q <= max; ++q)
		{
			for (int r = Mathx.Max(-max, -q - max); r <= Mathx.Min(max, -q + max); r++)
			{
				// The third offset s is added to R. Over this hexagon the set of (q, s) pairs
				// equals the set of (q, r) pairs, so the cells produced are the hexagon of radius
				// max around this cell.
				int s = -q - r;
				yield return new HHex(this.Q + q, this.R + s);

			}
		}
	}

	/// <summary>
	/// Returns all cubes on a straight path between this cube and another.
	/// </summary>
	readonly public IEnumerable<HHex> GetStraightPathTo(HHex hex, bool includeStart = false, bool includeEnd = true)
	{
		var distance = DistanceTo(hex);
		// Zero distance would divide by zero; with invDistance 0 every sample is this cell.
		float invDistance = distance == 0 ? 0f : 1f / distance;

		float q0 = Q;
		float r0 = R;

		float q1 = hex.Q;
		float r1 = hex.R;

		// For distance 3 with the defaults, i runs from 1 to 3, at t = 1/3, 2/3 and 1, so the
		// start is left out and the target is kept. For distance 0 a cell is yielded only when
		// both flags are true.
		int start = includeStart ? 0 : 1;
		int end = includeEnd ? distance : distance - 1;

		for (int i = start; i <= end; ++i)
		{
			float q = Mathx.Lerp(q0, q1, invDistance * i);
			float r = Mathx.Lerp(r0, r1, invDistance * i);
			// Each sample is interpolated in fractional axial coordinates and then rounded to the
			// nearest cell.
			yield return RoundFromFloats(q, r);
		}
	}

	/// <summary>
	/// Rotates this cube at the origin by the specified number of steps.
	/// </summary>
	/// <param name="rotations">The number of steps to rotate.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public HHex Rotate(int rotations)
	{
		// The switch handles only 0 to 5 and relies on Wrap to bring any step count into that
		// range.
		rotations = Mathx.Wrap(rotations, 0, 5);

		// Each step turns the cell a sixth of a turn about the origin: E (1, 0) becomes (0, 1),
		// which is SE, after one step; (-1, 1), SW, after two; and its negation W after three.
		return rotations switch
		{
			0 => this,
			1 => new(-CubeZ, -CubeY),
			2 => new(CubeY, CubeX),
			3 => new(-CubeX, -CubeZ),
			4 => new(CubeZ, CubeY),
			5 => new(-CubeY, -CubeX),
			_ => throw new Exception("Internal error."),
		};
	}

	/// <summary>
	/// Odd: column = x + (z - (z &amp; 1)) / 2 and row = z, where removing the low bit keeps the
	/// division exact for negative rows. For x = 0, z = 3 this gives (1, 3); Even adds the bit
	/// instead, giving (2, 3).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public IntVector2 ToOffset(HexOffsetType? offsetType = null) => (offsetType ?? DefaultOffsetType) switch
	{
		HexOffsetType.Odd => new(CubeX + (CubeZ - (CubeZ & 1)) / 2, CubeZ),
		HexOffsetType.Even => new(CubeX + (CubeZ + (CubeZ & 1)) / 2, CubeZ),
		var v => throw new ArgumentOutOfRangeException(nameof(offsetType), v, null),
	};

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	readonly public Vector2 ToPoint()
	{
		// Each Q step moves √3/2 along x; each R step moves 0.75 along y and half a column across.
		// So (1, 0) maps to (0.866, 0) and (0, 1) maps to (0.433, 0.75).
		float x = 0.8660254f * (Q + R / 2f);
		float y = .75f * R;
		return new(x, y);
	}

	readonly public IEnumerable<Vector2> GetCorners()
	{
		var center = ToPoint();

		// Pointy-topped cells: the corners lie at 30, 90, …, 330 degrees, half a unit from the
		// centre, where neighbouring centres lie √3/2 apart. GetEdges relies on this order to link
		// neighbouring corners.
		for (int i = 0; i < 6; i++)
		{
			Mathx.SinCos(Mathx.PIf / 6f + i * Mathx.PIf / 3f, out float sin, out float cos);
			yield return new(center.X + 0.5f * cos, center.Y + 0.5f * sin);
		}
	}

	/// <summary>
	/// Pairs each corner with the next to give six segments around the cell. The enumerator created
	/// up front supplies the first corner again after the loop, so the last edge closes back to it.
	/// </summary>
	readonly public IEnumerable<Segment> GetEdges()
	{
		var corners = GetCorners();
		bool first = true;
		Vector2 prev = default;
		var enumerator = corners.GetEnumerator();
		foreach (var c in corners)
		{
			if (first)
			{
				first = false;
			}
			else
			{
				yield return new(prev, c);
			}
			prev = c;
		}
		if (enumerator.MoveNext())
			yield return new(prev, enumerator.Current);
	}

	/// <summary>
	/// ToOffset and FromOffset use this whenever their type argument is null, so changing it
	/// changes both directions of every later default conversion.
	/// </summary>
	static public HexOffsetType DefaultOffsetType { get; set; } = HexOffsetType.Odd;

	/// <summary>
	/// A list node gets Q at "0" and R at "1"; other node kinds go through the serializer's
	/// reflective writer.
	/// </summary>
	readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker, MemberInfo member)
	{
		if (node is OTListNode list)
		{
			s.WriteToPath(list, "0", Q, member: member);
			s.WriteToPath(list, "1", R, member: member);
		}
		else
			s.ReflectiveWrite(node, this, null, member);
	}

	/// <summary>
	/// Q then R as 32-bit integers, which is the order the binary ReadContentFrom reads them back.
	/// </summary>
	readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker, MemberInfo member)
	{
		writer.Write(Q);
		writer.Write(R);
	}

	readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker, MemberInfo member)
	{
		// The using declaration disposes the data writer when the method ends; the bit-form reader
		// below expects the same Q-then-R order.
		using var writer = node.GetDataWriter();
		writer.Write(Q);
		writer.Write(R);
	}

	void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker, MemberInfo member)
	{
		// Accepts a group keyed Q and R, or a list whose items 0 and 1 are Q and R; any other node
		// kind throws with the node's path.
		if (source is OTGroupNode group)
		{
			Q = s.Read<int>(group["Q"], member: member);
			R = s.Read<int>(group["R"], member: member);
		}
		else if (source is OTListNode list)
		{
			Q = s.Read<int>(list[0], member: member);
			R = s.Read<int>(list[1], member: member);
		}
		else
			throw new DeserializeException("Unable to deserialize an XHex from ObjectText node at path \"" + source.PathWithFile + "\".");
	}

	void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker, MemberInfo member)
	{
		Q = source.ReadInt32();
		R = source.ReadInt32();
	}

	void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker, MemberInfo member)
	{
		using var reader = source.GetDataReader();
		Q = reader.ReadInt32();
		R = reader.ReadInt32();
	}

	/// <summary>
	/// Derives a new hex from a coordinate in offset form and in a certain offset type.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public HHex FromOffset(in IntVector2 offsetCoord, HexOffsetType? offsetType = null) => (offsetType ?? DefaultOffsetType) switch
	{
		HexOffsetType.Odd => new(offsetCoord.X - (offsetCoord.Y - (offsetCoord.Y & 1)) / 2, offsetCoord.Y),
		HexOffsetType.Even => new(offsetCoord.X - (offsetCoord.Y + (offsetCoord.Y & 1)) / 2, offsetCoord.Y),
		var v => throw new ArgumentOutOfRangeException(nameof(offsetType), v, null),
	};

	/// <summary>
	/// Inverse of ToPoint, where 0.57735026 is 1/√3: (0.866, 0) gives q = 1, r = 0, and (0.433,
	/// 0.75) gives q = 0, r = 1. The fractional result is rounded to the cell holding the point.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public HHex FromPoint(in Vector2 point)
	{
		float q = (point.X * 0.57735026f - point.Y / 3f) * 2f;
		float r = point.Y / (3f / 4f);

		return RoundFromFloats(q, r);
	}

	/// <summary>
	/// Cube rounding: all three cube coordinates are rounded, then the one that moved most is
	/// rebuilt from the other two so the sum is zero again. For q = 0.4, r = 0.4, y = -0.8 rounds
	/// to -1. Here x and z each moved 0.4 and y moved 0.2, and because xDiff does not exceed zDiff,
	/// z is rebuilt as 1, giving (0, 1).
	/// </summary>
	static public HHex RoundFromFloats(float q, float r)
	{
		float x = q;
		float z = r;
		float y = -x - z;

		float rx = Mathx.Round(x);
		float ry = Mathx.Round(y);
		float rz = Mathx.Round(z);

		float xDiff = Mathx.Abs(rx - x);
		float yDiff = Mathx.Abs(ry - y);
		float zDiff = Mathx.Abs(rz - z);

		// When y moved most, neither branch runs; that is enough because only x and z are
		// returned.
		if (xDiff > yDiff && xDiff > zDiff)
			rx = -ry - rz;
		else if (zDiff > yDiff)
			rz = -rx - ry;

		return new((int)rx, (int)rz);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public bool operator ==(in HHex left, HHex right) => left.Q == right.Q && left.R == right.R;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public bool operator !=(in HHex left, in HHex right) => left.Q != right.Q || left.R != right.R;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public HHex operator -(in HHex hex) => new(-hex.Q, -hex.R);


	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public HHex operator +(in HHex left, in HHex right) => new(left.Q + right.Q, left.R + right.R);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public HHex operator -(in HHex left, in HHex right) => new(left.Q - right.Q, left.R - right.R);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public HHex operator *(in HHex hc, int factor) => new(hc.Q * factor, hc.R * factor);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public HHex operator *(int factor, in HHex hc) => new(hc.Q * factor, hc.R * factor);

	/// <summary>
	/// Copies Q and R unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public implicit operator HHex(in VHex hex) => new(hex.Q, hex.R);

	/// <summary>
	/// The two-item tuple is (Q, R); the three-item tuple is (CubeX, CubeY, CubeZ).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public implicit operator (int, int)(in HHex hex) => (hex.Q, hex.R);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public implicit operator HHex(in (int, int) tuple) => new(tuple.Item1, tuple.Item2);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public implicit operator (int, int, int)(in HHex hex) => (hex.CubeX, hex.CubeY, hex.CubeZ);

	/// <summary>
	/// Axial offsets of the six neighbours, each at distance 1 from Zero and listed in order around
	/// the cell; GetAtDirection adds one of them to this cell.
	/// </summary>
	static public HHex E = new(1, 0);
	static public HHex NE = new(1, -1);
	static public HHex NW = new(0, -1);
	static public HHex W = new(-1, 0);
	static public HHex SW = new(-1, 1);
	static public HHex SE = new(0, 1);

	/// <summary>
	/// Inline means OnEditorGui draws both fields on one row.
	/// </summary>
	readonly EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) => EditorFormFactor.Inline;

	/// <summary>
	/// The outer row takes its read-only state from flags. It holds two half-width columns, each
	/// with a 24-wide label docked left and an integer field bound by ref to this instance's Q or
	/// R. The edited value is then returned boxed.
	/// </summary>
	object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
	{
		using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(), flags.ReadOnly()))
		{
			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding()))
			{
				gui.Label("Q:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24f));
				gui.Int32EditField(ref this.Q);
			}

			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding()))
			{
				gui.Label("R:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24f));
				gui.Int32EditField(ref this.R);
			}
		}

		return this;
	}
}
