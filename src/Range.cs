/*
 * Holds a pair of values of one type as a minimum and maximum, with equality, ordering, hashing,
 * text output and conversions from a single value or a tuple. The ObjectText hooks write a single
 * field when both ends are equal, two slots when the target is a list, and a group with Min and
 * Max entries otherwise. Reading accepts each of those shapes, plus a group holding Value. The
 * editor hook draws both ends side by side and returns the edited copy.
 */
using System.Collections;
using System.Reflection;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization.Base;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Developer.Editing;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui;
using static Ixmeno.Gui.Quick.QuickWidgetModifiers;

namespace Ixmeno;

/// <summary>
/// Represents a range of values as a minimum and maximum.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
[ReflectivePortableHashing(Explicit = true)]
[ReflectiveEditing(Explicit = true)]
public struct Range<T> : IEquatable<Range<T> >, IComparable, IComparable<Range<T> >,
	IObjectTextSerializable, IObjectTextContentDeserializable, IEditable
{
	/// <summary>
	/// Nothing here keeps Min at or below Max; constructors and conversions store both ends exactly
	/// as given.
	/// </summary>
	[PortableHash] [Editable] [Serialize(InheritMember=true)] public T Min;
	[PortableHash] [Editable] [Serialize(InheritMember=true)] public T Max;
	
	/// <summary>
	/// Compares the ends with object.Equals, so 3..3 is not ranged while 3..5 is; WriteTo uses this
	/// to choose between a single field and a pair.
	/// </summary>
	public readonly bool IsRanged => !Equals(Min, Max);

	/// <summary>
	/// Constructs a range with the provided minimum and maximum values.
	/// </summary>
	public Range(T min, T max)
	{
		Min = min;
		Max = max;
	}

	/// <summary>
	/// Constructs a non-ranged range whose minimum and maximum values are both equal to the provided <paramref name="value"/>.
	/// </summary>
	public Range(T value)
	{
		Min = value;
		Max = value;
	}

	/// <summary>
	/// Deconstructs this range into its <see cref="Min"/> and <see cref="Max"/> values.
	/// </summary>
	public readonly void Deconstruct(out T min, out T max)
	{
		min = Min;
		max = Max;
	}
	
	/// <inheritdoc />
	public readonly bool Equals(Range<T> other)
	{
		var comp = EqualityComparer<T>.Default;

		return comp.Equals(Min, other.Min)
			   && comp.Equals(Max, other.Max);
	}

	/// <inheritdoc />
	public override readonly bool Equals(object obj)
	{
		return obj is Range<T> other && Equals(other);
	}

	/// <inheritdoc />
	public override readonly int GetHashCode()
	{
		return HashCode.Combine(Min, Max);
	}

	readonly int IComparable.CompareTo(object obj)
	{
		// A non-Range argument fails the cast and throws instead of returning an order.
		return CompareTo((Range<T>)obj);
	}

	/// <inheritdoc />
	public readonly int CompareTo(Range<T> other)
	{
		// Orders by Min first and uses Max only as a tie-break, so 1..9 sorts before 2..3, and
		// 1..3 sorts before 1..9.
		int minCmp = Comparer<T>.Default.Compare(Min, other.Min);
		if (minCmp != 0)
			return minCmp;

		return Comparer<T>.Default.Compare(Max, other.Max);
	}

	/// <inheritdoc />
	public override readonly string ToString()
	{
		return $"{{Min: {Min}, Max: {Max}}}";
	}
	
	/// <summary>
	/// Explicitly implemented <see cref="IObjectTextSerializable"/>
	/// </summary>
	readonly void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo
	(
		ObjectTextSerializer s,
		IOTNode node,
		ProgressTracker progressTracker, MemberInfo member)
	{
		// A field node holds only one value, so a range whose ends differ is moved into a group
		// node before writing.
		if (IsRanged && node is OTFieldNode)
			node = OTGroupNode.Replace(node, null, null); // promote a field node to a group node if this range is ranged

		if (node is OTFieldNode on)
		{
			// Only reached when both ends are equal, so writing Min alone loses nothing; reading a
			// field sets both ends from it.
			s.Write(on, Min, WriteFlags.None, null, member);
		}
		else if (node is OTListNode ln)
		{
			// Fills slots 0 and 1 of the existing list, the layout ReadContentFrom expects from a
			// two-element list.
			s.Write(ln[0], Min, WriteFlags.None, null, member);
			s.Write(ln[1], Max, WriteFlags.None, null, member);
		}
		else
		{
			// Any other node kind becomes a group so both ends are written as named entries, even
			// when they are equal.
			if (node is not OTGroupNode)
				node = OTGroupNode.Replace(node, null, null);
			s.WriteToPath(node, "Min", Min, WriteFlags.None, null, member);
			s.WriteToPath(node, "Max", Max, WriteFlags.None, null, member);
		}
	}

	void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom
	(
		ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker, MemberInfo member)
	{
		// A single value in any shape becomes both ends; for example the list [3, 7] reads as 3..7
		// and [5] as 5..5.
		if (source is OTFieldNode fn)
		{
			Min = s.Read<T>(fn, ReadFlags.None, null, member);
			Max = Min;
		}
		else if (source is OTListNode ln)
		{
			if (ln.Count == 2)
			{
				Min = s.Read<T>(ln[0], ReadFlags.None, null, member);
				Max = s.Read<T>(ln[1], ReadFlags.None, null, member);
			}
			else if (ln.Count == 1)
			{
				Min = s.Read<T>(ln[0], ReadFlags.None, null, member);
				Max = Min;
			}
			else
			{
				throw new DeserializeException($"List at path \"{ln.PathWithFile}\" must have either 1 or 2 elements to deserialize a range.");
			}
		}
		else if (source is OTGroupNode gn)
		{
			// Value takes precedence when a group also holds Min and Max.
			if (gn.Contains("Value"))
			{
				Min = s.ReadFromPath<T>(gn, "Value", ReadFlags.None, null, member);
				Max = Min;
			}
			else if (gn.Contains("Min") && gn.Contains("Max"))
			{
				Min = s.ReadFromPath<T>(gn, "Min", ReadFlags.None, null, member);
				Max = s.ReadFromPath<T>(gn, "Max", ReadFlags.None, null, member);
			}
			else
			{
				// A group with neither form is read as one T, for element types that are
				// themselves stored as groups, giving a non-ranged result.
				Min = s.Read<T>(source, ReadFlags.None, null, member);
				Max = Min;
			}
		}
		else
		{
			throw new DeserializeException($"Unable to deserialize a Range from ObjectText node at path \"{source.PathWithFile}\".");
		}
	}

	public static implicit operator Range<T>(T value)
	{
		return new Range<T>(value);
	}

	public static implicit operator (T, T)(Range<T> range)
	{
		return (range.Min, range.Max);
	}

	public static implicit operator Range<T>((T, T) tuple)
	{
		return new Range<T>(tuple.Item1, tuple.Item2);
	}

	
	/// <summary>
	/// Explicit implementation for <see cref="IEditable"/>.
	/// </summary>
	readonly EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
	{
		return EditorFormFactor.Inline;
	}

	/// <summary>
	/// Explicit implementation for <see cref="IEditable"/>.
	/// </summary>
	object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
	{
		// Lays out two half-width columns, each with a 36-unit label docked left and the element
		// editor beside it; the caller's read-only flag is applied to the whole row.
		using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, WidgetPadding(0f, 0f), flags.ReadOnly()))
		{
			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, DisableAutoWidth, PercentileWidth(50f), WidgetPadding(0f, 0f)))
			{
				gui.Label("Min:", Dock(DockMode.Left), Width(36f));
				Min = (T)ef.OnEditorGui(gui, null, Min, curPath, EditorFlags.None);
			}
			
			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, DisableAutoWidth, PercentileWidth(50f), WidgetPadding(0f, 0f)))
			{
				gui.Label("Max:", Dock(DockMode.Left), Width(36f));
				Max = (T)ef.OnEditorGui(gui, null, Max, curPath, EditorFlags.None);
			}
		}
		
		// Min and Max were assigned on this instance, which is why the method is not readonly; the
		// edited copy is returned boxed, so the caller has to take the return value to see the
		// change.
		return this;
	}
}
