using System.Globalization;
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
using System.Reflection;
using Ixmeno.Gui;
using Ixmeno.Gui.Quick;
using static Ixmeno.Gui.Quick.QuickWidgetModifiers;
using static Ixmeno.Developer.Editing.EditorHelpers;

namespace Ixmeno.Geometry;

/// <summary>
/// Represents an angle and provides methods for manipulating and transforming angles.
/// </summary>
[ReflectivePortableHashing(Explicit = true)]
public readonly struct Angle : IBinarySerializable, IObjectBitsSerializable, IObjectTextSerializable, IEquatable<Angle>, IComparable, IComparable<Angle>, IEditable, IFormattable
{
	/// <summary>
	/// An angle of zero degrees.
	/// </summary>
	public static readonly Angle Zero = new Angle(0);

	/// <summary>
	/// An angle of ninety degrees (one quarter of a full circle).
	/// </summary>
	public static readonly Angle Ninety = new Angle((float) Math.PI / 2);

	/// <summary>
	/// An angle of one-hundred eighty degrees (one half of a full circle).
	/// </summary>
	public static readonly Angle OneEighty = new Angle((float) Math.PI);

	/// <summary>
	/// An angle of three-hundred sixty degrees (one full circle).
	/// </summary>
	public static readonly Angle ThreeSixty = new Angle((float) Math.PI * 2);

	/// <summary>
	/// The only stored state. Radians are kept exactly as given, with no wrapping, so negative
	/// values and values past a full turn pass through arithmetic, comparison and serialization
	/// unchanged.
	/// </summary>
	[PortableHash]
	private readonly float _radians;

	/// <summary>
	/// Returns true if this angle is equal to zero degrees.
	/// </summary>
	public bool IsEmpty => this == Zero;

	/// <summary>
	/// Creates a new instance of the Angle struct with the specified angle in radians.
	/// </summary>
	/// <param name="radians">The angle, in radians, to be stored in the Angle struct.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Angle(float radians)
	{
		_radians = radians;
	}

	/// <summary>
	/// Deserialization constructor.
	/// </summary>
	[ObjectTextConstructor]
	private Angle(IOTNode node)
	{
		if(node is OTFieldNode field)
		{
			// A bare number is read as radians. The "d"-suffixed degree form this type writes is
			// not a plain float, so it always falls through to the expression evaluator.
			if(!float.TryParse(field.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _radians))
				_radians = ExpressionEvaluator.Evaluate<float>(field);
		}
		else
		{
			// Group and list nodes are rejected; an angle is only ever read from a single field
			// value.
			throw new DeserializeException($"Cannot read Angle from non-Field node at path \"{node.PathWithFile}\".");
		}
	}

	/// <summary>
	/// Deserialization constructor.
	/// </summary>
	[BinaryConstructor][ObjectBitsConstructor]
	private Angle(BinaryReader reader)
	{
		// Reads exactly one 4-byte float, matching the single value that both the binary and
		// object-bits writers emit.
		_radians = reader.ReadSingle();
	}

	/// <summary>
	/// Checks for reference or value equality between this angle and the given object.
	/// </summary>
	public override bool Equals(object? obj) => obj is Angle a && Equals(a);

	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool Equals(Angle a) => _radians.Equals(a._radians);

	/// <inheritdoc cref="IComparable.CompareTo(object?)"/>
	int IComparable.CompareTo(object? obj) => CompareTo((Angle) obj!);

	/// <inheritdoc cref="IComparable{T}.CompareTo(T)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int CompareTo(Angle a)
	{
		// If either value is NaN, neither test holds and the result is 0.
		if(_radians > a._radians) return 1;
		if(_radians < a._radians) return -1;

		return 0;
	}

	/// <summary>
	/// Gets the hash code of this object.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override int GetHashCode() => _radians.GetHashCode();

	/// <summary>
	/// Gets the angle, in radians.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public float ToRadians() => _radians;

	/// <summary>
	/// Gets the angle, in degrees.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public float ToDegrees() => _radians / ((float) Math.PI * 2) * 360;

	/// <summary>
	/// Converts this angle to a string.
	/// </summary>
	public override string ToString() => ToDegrees() + "°";

	/// <inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)"/>
	public string ToString(string? format) => ToDegrees().ToString(format) + "°";

	/// <inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)"/>
	public string ToString(IFormatProvider? provider) => ToDegrees().ToString(provider) + "°";

	/// <inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)"/>
	public string ToString(string? format, IFormatProvider? provider) => ToDegrees().ToString(format, provider) + "°";

	/// <inheritdoc cref="IBaseSerializable{TBaseSerializer,TWriteTo}.WriteTo(TBaseSerializer, TWriteTo, ProgressTracker?, MemberInfo?)"/>
	void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
	{
		writer.Write(_radians);
	}

	/// <inheritdoc cref="IBaseSerializable{TBaseSerializer,TWriteTo}.WriteTo(TBaseSerializer, TWriteTo, ProgressTracker?, MemberInfo?)"/>
	void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker? progressTracker, MemberInfo? member)
	{
		using var ob = node.GetDataWriter();
		ob.Write(_radians);
	}

	/// <inheritdoc cref="IBaseSerializable{TBaseSerializer,TWriteTo}.WriteTo(TBaseSerializer, TWriteTo, ProgressTracker?, MemberInfo?)"/>
	void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker? pt, MemberInfo? member)
	{
		if(s == null)
			throw new ArgumentNullException(nameof(s));

		// ToDegrees divides by a full turn and scales by 360. For example, π/2 gives 0.25 × 360 =
		// 90.
		float degrees = ToDegrees();
		// Text stores degrees, not radians, with a "d" suffix. Invariant culture keeps the decimal
		// separator as '.', so Ninety is written as "90d" in every locale.
		s.Write(node, degrees.ToString(CultureInfo.InvariantCulture)+"d", member: member);
	}

	/// <summary>
	/// Converts an angle, in degrees, to an Angle instance.
	/// </summary>
	/// <param name="degrees">The angle, in degrees.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Angle FromDegrees(float degrees) => (Angle) (degrees / 360 * ((float) Math.PI * 2));

	/// <summary>
	/// Linearly interpolates between two angles.
	/// </summary>
	/// <param name="from">The starting angle.</param>
	/// <param name="to">The ending angle.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	/// <returns>The interpolated angle.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Angle Lerp(Angle from, Angle to, float t) => Mathx.Lerp(from, to, t);

	/// <summary>
	/// Performs a flattened ease-in interpolation between two angles.
	/// </summary>
	/// <param name="from">The starting angle.</param>
	/// <param name="to">The ending angle.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	/// <returns>The interpolated angle.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Angle EaseIn(Angle from, Angle to, float t) => Mathx.EaseIn(from, to, t);

	/// <summary>
	/// Performs a flattened ease-out interpolation between two angles.
	/// </summary>
	/// <param name="from">The starting angle.</param>
	/// <param name="to">The ending angle.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	/// <returns>The interpolated angle.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Angle EaseOut(Angle from, Angle to, float t) => Mathx.EaseOut(from, to, t);

	/// <summary>
	/// Performs a smoothstep interpolation between two angles.
	/// </summary>
	/// <param name="from">The starting angle.</param>
	/// <param name="to">The ending angle.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	/// <returns>The interpolated angle.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Angle EaseInOut(Angle from, Angle to, float t) => Mathx.EaseInOut(from, to, t);

	/// <summary>
	/// Checks for value equality between two angles.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator ==(Angle a1, Angle a2) => a1._radians == a2._radians;

	/// <summary>
	/// Checks for value inequality between two angles.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator !=(Angle a1, Angle a2) => a1._radians != a2._radians;

	/// <summary>
	/// Converts an Angle to a float representing the angle in radians.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator float(Angle a) => a._radians;

	/// <summary>
	/// Converts a float to an Angle representing the angle in radians.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static implicit operator Angle(float radians) => new (radians);

	/// <summary>
	/// Angles are always edited inline, whatever the member or flags.
	/// </summary>
	EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
		=> EditorFormFactor.Inline;

	/// <summary>
	/// Renders a GUI for editing the object.
	/// </summary>
	/// <param name="gui">An object controlling the method calls to render the GUI.</param>
	/// <param name="ef">The editor factory creating this editor, which can be used to create sub-editors.</param>
	/// <param name="member">The member, if any, associated with the object being edited.</param>
	/// <param name="curPath">The current path in the object being edited, for querying editor state data.</param>
	/// <param name="flags">Flags describing editor capabilities and inspecting state.</param>
	/// <returns>The new value of the object, or something that just indicates the value was unmodified.</returns>
	object? IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
	{
		// Both settings are keyed by curPath, so each edited angle keeps its own unit and display
		// choice.
		var isRadiansVar = gui.GetVariable<bool>(curPath + ".isRadians");
		var useSlider = gui.GetVariable<bool>(curPath + ".useSlider", false);

		ContextMenuRef contextMenuRef;
		// The menu reference is handed to the field or slider below so that its context menu
		// offers these toggles.
		using(gui.ContextMenu(out contextMenuRef))
		{
			// The state is captured before any item is drawn, so a click on the first radio item
			// does not change what the second one shows in the same pass. The "&&" guard writes
			// only when the mode actually changes.
			bool isRadians = isRadiansVar;
			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Degrees", !isRadians) && isRadians)
				isRadiansVar.Value = false;

			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Radians", isRadians) && !isRadians)
				isRadiansVar.Value = true;

			gui.MenuSeparator();

			// Same capture-and-guard pattern, here for text versus slider.
			bool showSlider = useSlider;
			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Text", !showSlider) && showSlider)
				useSlider.Value = false;

			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Slider", showSlider) && !showSlider)
				useSlider.Value = true;
		}

		if(useSlider)
		{
			// The radians slider covers 0 to 2π. It steps by 1% of a turn (about 0.0628) and pages
			// by 10% (about 0.628).
			if(isRadiansVar)
				return (Angle) gui.HorizontalScrollBar(_radians, contextMenuRef, MinValue(0), MaxValue(ThreeSixty), IncrementAmount(0.01f*ThreeSixty), PageSize(0.10f*ThreeSixty), ShowValueText, ValueTextFormat("0.00"));
			// The degree slider covers 0 to 360 in steps of 1 and pages of 10. The result is
			// converted back so the stored value stays in radians.
			return FromDegrees(gui.HorizontalScrollBar(ToDegrees(), contextMenuRef, MinValue(0), MaxValue(360), IncrementAmount(1), PageSize(10), ShowValueText, ValueTextFormat("0.0")));
		}

		if(isRadiansVar)
			return (Angle) gui.SingleEditField((float) this, contextMenuRef, ContextMenuTooltip, ReadOnly(flags));
		// Degree edits round-trip through ToDegrees and FromDegrees, so the stored radians may
		// differ in the last float bits even when the shown number is unchanged.
		return FromDegrees(gui.SingleEditField(ToDegrees(), contextMenuRef, ContextMenuTooltip, ReadOnly(flags)));
	}
}
