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
/// Represents a direction in radians. Unlike <see cref="Angle"/>, the value is wrapped into
/// [<see cref="LowerBound"/>, <see cref="UpperBound"/>) whenever a direction is made, so two
/// directions a full turn apart are the same direction. Y grows downward, so
/// <see cref="Down"/> is +π/2.
/// </summary>
[ReflectivePortableHashing(Explicit = true)]
public readonly struct Direction : IBinarySerializable, IObjectBitsSerializable, IObjectTextSerializable, IEquatable<Direction>, IEditable, IFormattable
{
	/// <summary>
	/// The smallest stored value, −π (inclusive).
	/// </summary>
	public const float LowerBound = -Mathx.PIf;

	/// <summary>
	/// The bound the stored value stays below, π (exclusive).
	/// </summary>
	public const float UpperBound = Mathx.PIf;

	/// <summary>
	/// The direction of positive X; the same as <see cref="Right"/>.
	/// </summary>
	public static readonly Direction Zero = new Direction(0);

	/// <summary>
	/// The direction of positive X.
	/// </summary>
	public static readonly Direction Right = new Direction(0);

	/// <summary>
	/// The direction of positive Y.
	/// </summary>
	public static readonly Direction Down = new Direction(Mathx.HalfPIf);

	/// <summary>
	/// The direction of negative X. π wraps to the lower bound −π.
	/// </summary>
	public static readonly Direction Left = new Direction(Mathx.PIf);

	/// <summary>
	/// The direction of negative Y.
	/// </summary>
	public static readonly Direction Up = new Direction(-Mathx.HalfPIf);

	/// <summary>
	/// The only stored state, always within [LowerBound, UpperBound).
	/// </summary>
	[PortableHash]
	private readonly float _radians;

	/// <summary>
	/// Creates a direction from radians, wrapped into [−π, π): 3π/2 becomes −π/2.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Direction(float radians)
	{
		_radians = Wrap(radians);
	}

	/// <summary>
	/// Wraps into [LowerBound, UpperBound): <see cref="Mathx.WrapAngle(float)"/> gives π for −π − 2πk, taken here as −π.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static float Wrap(float radians)
	{
		float wrapped = Mathx.WrapAngle(radians);
		return wrapped == UpperBound ? LowerBound : wrapped;
	}

	/// <summary>
	/// Deserialization constructor.
	/// </summary>
	[ObjectTextConstructor]
	private Direction(IOTNode node)
	{
		if(node is OTFieldNode field)
		{
			// As with Angle, a bare number is radians and anything else, such as the "d"-suffixed
			// degree form written below, goes through the expression evaluator.
			if(!float.TryParse(field.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float radians))
				radians = ExpressionEvaluator.Evaluate<float>(field);
			_radians = Wrap(radians);
		}
		else
		{
			throw new DeserializeException($"Cannot read Direction from non-Field node at path \"{node.PathWithFile}\".");
		}
	}

	/// <summary>
	/// Deserialization constructor.
	/// </summary>
	[BinaryConstructor][ObjectBitsConstructor]
	private Direction(BinaryReader reader)
	{
		_radians = Wrap(reader.ReadSingle());
	}

	/// <summary>
	/// Checks for value equality between this direction and the given object.
	/// </summary>
	public override bool Equals(object? obj) => obj is Direction d && Equals(d);

	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool Equals(Direction d) => _radians.Equals(d._radians);

	/// <summary>
	/// Gets the hash code of this object.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override int GetHashCode() => _radians.GetHashCode();

	/// <summary>
	/// Gets the direction in degrees, within [−180, 180).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public float ToDegrees() => _radians / Mathx.PIf * 180f;

	/// <summary>
	/// Creates a direction from degrees.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction FromDegrees(float degrees) => new Direction(degrees / 180f * Mathx.PIf);

	/// <summary>
	/// Maps the range onto 65536 even steps, step 0 being −π. A value that rounds up to a full
	/// turn wraps back to 0, which is the same direction.
	/// </summary>
	public ushort ToUInt16() => unchecked((ushort)(int)MathF.Round((_radians - LowerBound) * (65536f / Mathx.TwoPIf)));

	/// <summary>
	/// The inverse of <see cref="ToUInt16"/>.
	/// </summary>
	public static Direction FromUInt16(ushort value) => new Direction(value * (Mathx.TwoPIf / 65536f) + LowerBound);

	/// <summary>
	/// The counter-clockwise (positive) angle from this direction to d, within [0, 2π).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Angle PositiveAngleTo(Direction d)
	{
		float diff = d._radians - _radians;
		if(diff < 0) diff += Mathx.TwoPIf;
		return new Angle(diff);
	}

	/// <summary>
	/// The size of the smaller turn between the two directions, within [0, π].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public float AngularDistanceTo(Direction d) => MathF.Abs(SignedAngleTo(d));

	/// <summary>
	/// Turns toward target by at most |delta|, the way the sign of delta points (positive is
	/// counter-clockwise), and never past target. As with Mathx.ReconcileToward, a delta pointing
	/// the other way only stops at target after going round.
	/// </summary>
	public Direction ReconcileToward(Direction target, float delta)
	{
		if(delta > 0)
			return new Direction(_radians + MathF.Min(delta, (float)PositiveAngleTo(target)));
		if(delta < 0)
			return new Direction(_radians - MathF.Min(-delta, (float)target.PositiveAngleTo(this)));
		return this;
	}

	/// <summary>
	/// The shortest signed turn from this direction to d, within [−π, π).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private float SignedAngleTo(Direction d) => Mathx.WrapAngle(d._radians - _radians);

	/// <summary>
	/// Converts this direction to a string, in degrees.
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

		// Text stores degrees with a "d" suffix, as Angle does: Down is written as "90d".
		s.Write(node, ToDegrees().ToString(CultureInfo.InvariantCulture)+"d", member: member);
	}

	/// <summary>
	/// Interpolates along the shorter way round: from 170° to −170° passes through 180°, not 0°.
	/// </summary>
	/// <param name="from">The starting direction.</param>
	/// <param name="to">The ending direction.</param>
	/// <param name="t">The <b>normalized</b> interpolation distance (between 0f and 1f).</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction Lerp(Direction from, Direction to, float t) => new Direction(from._radians + Mathx.Lerp(0f, from.SignedAngleTo(to), t));

	/// <summary>
	/// Performs a flattened ease-in interpolation along the shorter way round.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction EaseIn(Direction from, Direction to, float t) => new Direction(from._radians + Mathx.EaseIn(0f, from.SignedAngleTo(to), t));

	/// <summary>
	/// Performs a flattened ease-out interpolation along the shorter way round.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction EaseOut(Direction from, Direction to, float t) => new Direction(from._radians + Mathx.EaseOut(0f, from.SignedAngleTo(to), t));

	/// <summary>
	/// Performs a smoothstep interpolation along the shorter way round.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction EaseInOut(Direction from, Direction to, float t) => new Direction(from._radians + Mathx.EaseInOut(0f, from.SignedAngleTo(to), t));

	/// <summary>
	/// Checks for value equality between two directions.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator ==(Direction d1, Direction d2) => d1._radians == d2._radians;

	/// <summary>
	/// Checks for value inequality between two directions.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool operator !=(Direction d1, Direction d2) => d1._radians != d2._radians;

	/// <summary>
	/// Turns the direction by the given radians; an <see cref="Angle"/> works through its float
	/// conversion.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction operator +(Direction d, float radians) => new Direction(d._radians + radians);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction operator -(Direction d, float radians) => new Direction(d._radians - radians);

	/// <summary>
	/// Adds the two directions as angles from <see cref="Zero"/>, wrapping the sum.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction operator +(Direction d1, Direction d2) => new Direction(d1._radians + d2._radians);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Direction operator -(Direction d1, Direction d2) => new Direction(d1._radians - d2._radians);

	/// <summary>
	/// Gets the direction in radians, within [−π, π).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator float(Direction d) => d._radians;

	/// <summary>
	/// Wraps radians into a direction.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator Direction(float radians) => new Direction(radians);

	/// <summary>
	/// Gets the direction as an angle from <see cref="Zero"/>, within [−π, π).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator Angle(Direction d) => new Angle(d._radians);

	/// <summary>
	/// Wraps an angle into a direction.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator Direction(Angle a) => new Direction(a.ToRadians());

	/// <summary>
	/// Directions are always edited inline.
	/// </summary>
	EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
		=> EditorFormFactor.Inline;

	/// <summary>
	/// Renders a GUI for editing the direction, with the same degrees/radians and text/slider
	/// choices as <see cref="Angle"/>; the sliders span the wrapped range.
	/// </summary>
	object? IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags)
	{
		var isRadiansVar = gui.GetVariable<bool>(curPath + ".isRadians");
		var useSlider = gui.GetVariable<bool>(curPath + ".useSlider", false);

		ContextMenuRef contextMenuRef;
		using(gui.ContextMenu(out contextMenuRef))
		{
			bool isRadians = isRadiansVar;
			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Degrees", !isRadians) && isRadians)
				isRadiansVar.Value = false;

			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Radians", isRadians) && !isRadians)
				isRadiansVar.Value = true;

			gui.MenuSeparator();

			bool showSlider = useSlider;
			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Text", !showSlider) && showSlider)
				useSlider.Value = false;

			if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Slider", showSlider) && !showSlider)
				useSlider.Value = true;
		}

		if(useSlider)
		{
			if(isRadiansVar)
				return (Direction) gui.HorizontalScrollBar(_radians, contextMenuRef, MinValue(LowerBound), MaxValue(UpperBound), IncrementAmount(0.01f*Mathx.TwoPIf), PageSize(0.10f*Mathx.TwoPIf), ShowValueText, ValueTextFormat("0.00"));
			return FromDegrees(gui.HorizontalScrollBar(ToDegrees(), contextMenuRef, MinValue(-180), MaxValue(180), IncrementAmount(1), PageSize(10), ShowValueText, ValueTextFormat("0.0")));
		}

		if(isRadiansVar)
			return (Direction) gui.SingleEditField(_radians, contextMenuRef, ContextMenuTooltip, ReadOnly(flags));
		return FromDegrees(gui.SingleEditField(ToDegrees(), contextMenuRef, ContextMenuTooltip, ReadOnly(flags)));
	}
}
