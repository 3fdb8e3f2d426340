using System.Reflection;
using System.Runtime.CompilerServices;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Developer.Editing;

namespace Ixmeno.Geometry;

/// <summary>
/// Represents an arc with a specific width starting at a near edge direction.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
public struct Arc : IEquatable<Arc>, IComparable, IComparable<Arc>, IFormattable, 
					IObjectTextSerializable, IBinarySerializable, IObjectBitsSerializable, 
					IObjectTextContentDeserializable, IBinaryContentDeserializable, IObjectBitsContentDeserializable
{
	/// <summary>
	/// An arc with no extent spanning the direction zero degrees.
	/// </summary>
	public static readonly Arc Zero = new (Direction.Zero, Angle.Zero);

	/// <summary>
	/// An arc extending the full 360 degrees, starting and ending at zero degrees.
	/// </summary>
	public static readonly Arc ThreeSixty = new (Direction.Zero, Angle.ThreeSixty);

	/// <summary>
	/// The near edge of the arc; the direction that starts the arc.
	/// </summary>
	[Serialize(InheritMember=true)][PortableHash][Editable]
	public Direction NearEdge;

	/// <summary>
	/// The width of the arc; the angle that starts at the NearEdge direction and extends around by a certain amount.
	/// </summary>
	[Serialize(InheritMember=true)][PortableHash][Editable]
	public Angle Width;

	/// <summary>
	/// Gets the direction of the far edge of the arc.
	/// </summary>
	public readonly Direction FarEdge
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => NearEdge + Width;
	}

	/// <summary>
	/// Gets the direction of the center of the arc.
	/// </summary>
	public readonly Direction Center
	{
		// The center lies half the width past the near edge. Near 30° with width 60° gives a
		// center of 60°.
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => NearEdge + Width / 2;
	}

	/// <summary>
	/// Constructs an arc from a given near-edge direction and a width extending clockwise.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Arc(Direction nearEdge, Angle width)
	{
		// Fields are stored as given, so the width may be negative or exceed a full turn.
		// Regularize flips a negative width. Containment and intersection treat any width of 2π or
		// more as the whole circle.
		NearEdge = nearEdge;
		Width = width;
	}

	#region Comparison
	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Equals(in Arc a) => NearEdge.Equals(a.NearEdge) && Width.Equals(a.Width);

	/// <inheritdoc cref="object.Equals(object?)"/>
	public override readonly bool Equals(object? obj) => obj is Arc a && Equals(in a);

	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	readonly bool IEquatable<Arc>.Equals(Arc other) => Equals(in other);

	/// <inheritdoc cref="IComparable.CompareTo(object?)"/>
	readonly int IComparable.CompareTo(object? obj) => CompareTo((Arc) obj!);

	/// <inheritdoc cref="IComparable{T}.CompareTo(T)"/>
	public readonly int CompareTo(in Arc a)
	{
		// put near arcs first
		if((float) NearEdge > (float) a.NearEdge) return  1;
		if((float) NearEdge < (float) a.NearEdge) return -1;

		// put narrow arcs first
		if(Width > a.Width) return  1;
		if(Width < a.Width) return -1;

		// Arcs with an equal near edge and width compare as 0.
		return 0;
	}

	/// <inheritdoc cref="IComparable{T}.CompareTo(T)"/>
	int IComparable<Arc>.CompareTo(Arc other) => CompareTo(other);

	/// <inheritdoc cref="object.GetHashCode"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override readonly int GetHashCode()
	{
		// Multiply-and-add combine. The near edge is multiplied once more than the width, so
		// swapping the two values changes the hash.
		int hash = 17;
		hash = hash * 23 + NearEdge.GetHashCode();
		hash = hash * 23 + Width.GetHashCode();
		return hash;
	}
	#endregion Comparison

	#region Transformation
	/// <summary>
	/// Rotates this arc by the given value.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly Arc Rotate(float radians) => new (NearEdge + radians, Width);
	#endregion Transformation

	#region Intersection
	/// <summary>
	/// Returns <b>true</b> if this arc contains the given direction.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(Direction d)
	{
		// A full turn or more covers every direction.
		if((float) Width >= Mathx.Tau) return true;
		// The test is strict, so a direction at exactly offset Width from the near edge (the far
		// edge) is outside.
		return NearEdge.PositiveAngleTo(d) < Width;
	}

	/// <summary>
	/// Returns <b>true</b> if this arc contains the given arc.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public readonly bool Contains(in Arc a)
	{
		if((float) Width >= Mathx.Tau) return true;
		float offset = (float) NearEdge.PositiveAngleTo(a.NearEdge);
		// Unlike the direction test, this one is inclusive, so an arc ending exactly on this arc's
		// far edge still counts. With near 0° and width 90°, an arc at 30° of width 60° reaches
		// 90° and is contained.
		return offset + a.Width <= Width;
	}

	/// <summary>
	/// Returns the direction contained by this arc (this arc itself) that is the shortest distance to the given direction.
	/// </summary>
	public readonly Direction ClampDirection(Direction d)
	{
		// Directions inside are returned unchanged; outside ones snap to the closer edge.
		if(Contains(d)) return d;

		float a = NearEdge.AngularDistanceTo(d);
		float b = FarEdge.AngularDistanceTo(d);
		// The comparison is strict, so a tie goes to the far edge.
		if(a < b) return NearEdge;
		else return FarEdge;
	}

	/// <summary>
	/// Returns <b>true</b> if this arc intersects with the given arc.
	/// </summary>
	public readonly bool IntersectsWith(in Arc a) => Contains(a.NearEdge) || a.Contains(NearEdge);

	/// <summary>
	/// Returns the intersection of this arc with the given arc if they intersect, or <b>null</b> otherwise.
	/// </summary>
	public readonly Arc? FindIntersection(in Arc a)
	{
		// A full-circle arc overlaps everything, so the result is simply the other arc, even when
		// that one is also full.
		if((float) Width >= Mathx.Tau)
			return a;
		if((float) a.Width >= Mathx.Tau)
			return this;

		// The overlap starts at whichever near edge lies inside the other arc and ends at the
		// earlier of the two far edges. With this arc at 0° width 90° and the other at 60° width
		// 60°, the result is 60° with width min(60°, 30°) = 30°.
		if(Contains(a.NearEdge))
			return new Arc(a.NearEdge, Mathx.Min(a.Width, a.NearEdge.PositiveAngleTo(FarEdge)));
		else if(a.Contains(NearEdge))
			return new Arc(NearEdge, Mathx.Min(Width, NearEdge.PositiveAngleTo(a.FarEdge)));
		
		// Neither near edge lies inside the other arc, so the arcs are disjoint.
		return null;
	}

	/// <summary>
	/// Finds the intersections between this arc and the given arc.
	/// </summary>
	/// <returns><b>true</b> if any intersction was found between the arcs; <b>false</b> if neither arc intersects the other.</returns>
	public readonly bool FindIntersection(in Arc a, out Arc? intersection1, out Arc? intersection2)
	{
		if((float) Width >= Mathx.Tau)
		{
			intersection1 = a;
			intersection2 = null;
			return true;
		}
		if((float) a.Width >= Mathx.Tau)
		{
			intersection1 = this;
			intersection2 = null;
			return true;
		}

		// Two arcs can overlap in two separate pieces when each contains the other's near edge.
		// With this arc at 0° width 270° and the other at 180° width 270°, the pieces are 180° to
		// 270° and 0° to 90°.
		if(Contains(a.NearEdge))
		{
			intersection1 = new Arc(a.NearEdge, Mathx.Min(a.Width, a.NearEdge.PositiveAngleTo(FarEdge)));
			// With equal near edges, both tests would describe a piece from the same start, so
			// only one is reported.
			if(NearEdge != a.NearEdge && a.Contains(NearEdge))
				intersection2 = new Arc(NearEdge, Mathx.Min(Width, NearEdge.PositiveAngleTo(a.FarEdge)));
			else
				intersection2 = null;
			return true;
		}
		else if(a.Contains(NearEdge))
		{
			// Only the other arc reaches into this one, giving a single piece that starts at this
			// near edge.
			intersection1 = new Arc(NearEdge, Mathx.Min(Width, NearEdge.PositiveAngleTo(a.FarEdge)));
			intersection2 = null;
			return true;
		}
		
		// The arcs are disjoint: both outputs are null and the result is false.
		intersection1 = null;
		intersection2 = null;
		return false;
	}

	/// <summary>
	/// Returns an arc with a positive angle from this arc. If the <see cref="Width"/> is already positive the
	/// returned arc is equal to this arc; otherwise, the <see cref="NearEdge"/> of the returned arc is the <see cref="FarEdge"/>
	/// of this arc and the <see cref="Width"/> the returned arc is the negation of the width of this arc.
	/// </summary>
	public readonly Arc Regularize()
	{
		// A negative width runs backwards from the near edge, so the far edge becomes the start.
		// Near 90° with width −30° becomes near 60° with width 30°. A zero width is returned
		// unchanged.
		if((float) Width < 0)
			return new Arc(FarEdge, -(float) Width);
		return this;
	}
	#endregion Intersection

	/// <summary>
	/// Converts this arc to a string.
	/// </summary>
	public override readonly string ToString() => $"{{NearEdge={NearEdge}, Width={Width}}}";

	/// <inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)"/>
	public readonly string ToString(string? format) => $"{{NearEdge={NearEdge.ToString(format)}, Width={Width.ToString(format)}}}";

	/// <inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)"/>
	public readonly string ToString(IFormatProvider? provider) => $"{{NearEdge={NearEdge.ToString(provider)}, Width={Width.ToString(provider)}}}";

	/// <inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)"/>
	public readonly string ToString(string? format, IFormatProvider? provider) => $"{{NearEdge={NearEdge.ToString(format, provider)}, Width={Width.ToString(format, provider)}}}";

	#region Serialization
	/// <inheritdoc cref="IBaseSerializable{TBaseSerializer,TWriteTo}.WriteTo(TBaseSerializer, TWriteTo, ProgressTracker?, MemberInfo?)"/>
	readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? progressTracker, MemberInfo? member)
	{
		// A list node is written by position, with index 0 the near edge and 1 the width, matching
		// the list branch of ReadContentFrom. Any other node gets the reflective form.
		if(node is OTListNode list)
		{
			s.WriteToPath(node, "0", NearEdge, member: member);
			s.WriteToPath(node, "1", Width, member: member);
		}
		else
		{
			s.ReflectiveWrite(node, this, progressTracker: null, member: member);
		}
	}

	/// <inheritdoc cref="IBaseSerializable{TBaseSerializer,TWriteTo}.WriteTo(TBaseSerializer, TWriteTo, ProgressTracker?, MemberInfo?)"/>
	readonly void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
	{
		// Both binary forms store the near edge and then the width as two 4-byte floats. The
		// readers below must keep the same order.
		writer.Write((float) NearEdge);
		writer.Write((float) Width);
	}
	
	/// <inheritdoc cref="IBaseSerializable{TBaseSerializer,TWriteTo}.WriteTo(TBaseSerializer, TWriteTo, ProgressTracker?, MemberInfo?)"/>
	readonly void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker, MemberInfo? member)
	{
		using var writer = node.GetDataWriter();
		writer.Write((float) NearEdge);
		writer.Write((float) Width);
	}

	/// <inheritdoc cref="IBaseContentDeserializable{TDeserializer,TContainingNode}.ReadContentFrom(TDeserializer,TContainingNode, ProgressTracker, MemberInfo?)"/>
	void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker, MemberInfo? member)
	{
		if(source is OTGroupNode group)
		{
			// Group nodes are read using the field names as keys, so renaming either field breaks
			// reading existing group text.
			NearEdge = s.Read<Direction>(group["NearEdge"], member: member);
			Width = s.Read<Angle>(group["Width"], member: member);
		}
		else if(source is OTListNode list)
		{
			NearEdge = s.Read<Direction>(list[0], member: member);
			Width = s.Read<Angle>(list[1], member: member);
		}
		else
		{
			// Field nodes and any other kind cannot hold both parts and are rejected.
			throw new DeserializeException($"Unable deserialize an {nameof(Arc)} from the node at path \"{source.PathWithFile}\".");
		}
	}

	/// <inheritdoc cref="IBaseContentDeserializable{TDeserializer,TContainingNode}.ReadContentFrom(TDeserializer,TContainingNode, ProgressTracker, MemberInfo?)"/>
	void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker? progressTracker, MemberInfo? member)
	{
		// Same order as the writers: near edge first, then width.
		NearEdge = new Direction(source.ReadSingle());
		Width = source.ReadSingle();
	}

	/// <inheritdoc cref="IBaseContentDeserializable{TDeserializer,TContainingNode}.ReadContentFrom(TDeserializer,TContainingNode, ProgressTracker, MemberInfo?)"/>
	void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker? progressTracker, MemberInfo? member)
	{
		using var reader = source.GetDataReader();
		NearEdge = new Direction(reader.ReadSingle());
		Width = reader.ReadSingle();
	}
	#endregion Serialization

	/// <summary>
	/// Creates an arc centered on a specified direction.
	/// </summary>
	/// <param name="centerDirection">Direction of the center of the arc.</param>
	/// <param name="width">The width of the arc.</param>
	public static Arc CenteredOn(Direction centerDirection, Angle width) => new (centerDirection - width / 2, width);

	/// <summary>
	/// Creates an arc starting at the given near-edge direction and extending clockwise to the given far-edge direction.
	/// </summary>
	public static Arc FromEdges(Direction nearEdge, Direction farEdge) => new (nearEdge, nearEdge.PositiveAngleTo(farEdge));

	/// <summary>
	/// Returns an arc boundary around the the two given arcs; the result will be one of the two given arcs (or the same arc) if
	/// one of them extends from the same near edge and covers the given arc; otherwise the result will be a new arc with a near edge
	/// starting on whichever of the near edges is smaller in the clockwise (positive) direction.
	/// </summary>
	public static Arc BoundArcs(in Arc arc1, in Arc arc2)
	{
		// This check is inclusive: arc2 starts inside arc1 or exactly at its far edge. If arc2
		// also ends within arc1, arc1 already bounds both. Otherwise the bound runs from arc1's
		// near edge to arc2's far edge.
		if(arc1.NearEdge.PositiveAngleTo(arc2.NearEdge) <= arc1.Width)
		{
			if(arc1.NearEdge.PositiveAngleTo(arc2.NearEdge) + arc2.Width <= arc1.Width)
				return arc1;
			return new Arc(arc1.NearEdge, arc1.NearEdge.PositiveAngleTo(arc2.NearEdge) + arc2.Width);
		}
		else if(arc2.NearEdge.PositiveAngleTo(arc1.NearEdge) <= arc2.Width)
		{
			// Mirror case, where arc1 starts inside arc2.
			if(arc2.NearEdge.PositiveAngleTo(arc1.NearEdge) + arc1.Width <= arc2.Width)
				return arc2;
			return new Arc(arc2.NearEdge, arc2.NearEdge.PositiveAngleTo(arc1.NearEdge) + arc1.Width);
		}

		// Disjoint arcs can be bounded going either way around. The narrower candidate wins, and a
		// tie keeps option1. Arcs from 0° to 30° and from 90° to 120° give 120° versus 300°, so
		// option1 is chosen.
		var option1 = FromEdges(arc1.NearEdge, arc2.FarEdge);
		var option2 = FromEdges(arc2.NearEdge, arc1.FarEdge);
		if(option1.Width <= option2.Width)
			return option1;
		else
			return option2;
	}

	/// <summary>
	/// Linearly interpolates between two arcs.
	/// </summary>
	/// <param name="from">The starting arc.</param>
	/// <param name="to">The ending arc.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	/// <returns>The interpolated arc.</returns>
	public static Arc Lerp(in Arc from, in Arc to, float t) => new (Direction.Lerp(from.NearEdge, to.NearEdge, t), Angle.Lerp(from.Width, to.Width, t));

	/// <summary>
	/// Performs a flattened ease-in interpolation between two arcs.
	/// </summary>
	/// <param name="from">The starting arc.</param>
	/// <param name="to">The ending arc.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	/// <returns>The interpolated arc.</returns>
	public static Arc EaseIn(in Arc from, in Arc to, float t) => new (Direction.EaseIn(from.NearEdge, to.NearEdge, t), Angle.EaseIn(from.Width, to.Width, t));

	/// <summary>
	/// Performs a flattened ease-out interpolation between two arcs.
	/// </summary>
	/// <param name="from">The starting arc.</param>
	/// <param name="to">The ending arc.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	/// <returns>The interpolated arc.</returns>
	public static Arc EaseOut(in Arc from, in Arc to, float t) => new (Direction.EaseOut(from.NearEdge, to.NearEdge, t), Angle.EaseOut(from.Width, to.Width, t));

	/// <summary>
	/// Performs a smoothstep interpolation between two arcs.
	/// </summary>
	/// <param name="from">The starting arc.</param>
	/// <param name="to">The ending arc.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	/// <returns>The interpolated arc.</returns>
	public static Arc EaseInOut(in Arc from, in Arc to, float t) => new (Direction.EaseInOut(from.NearEdge, to.NearEdge, t), Angle.EaseInOut(from.Width, to.Width, t));

	/// <summary>
	/// Checks for value equality between two arcs.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator ==(in Arc  a1, in Arc a2) => a1.NearEdge == a2.NearEdge && a1.Width == a2.Width;

	/// <summary>
	/// Checks for value inequality between two arcs.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator !=(in Arc a1, in Arc a2) => a1.NearEdge != a2.NearEdge || a1.Width != a2.Width;
}
