/*
 * A static widget that draws a second nine-slice over the part of the bar that a
 * FilledRectProvider marks as filled, with UVs for that slice's centre sprite managed from the
 * filled rect. Value, EmptyValue and FullValue are stored floats whose setters raise a change
 * event only when the new value differs. EmptyValue and FullValue are also exposed as MinValue and
 * MaxValue of IRangedValueProvider<float>, and their change events are reachable only through that
 * interface. The constructor builds the fill chain in order, then copies settings from a template,
 * which is the lazily built Default unless another is given.
 */
using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Values;
using Ixmeno.Serialization;
using System;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A static widget showing a bar with pixel-wise progress.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class ProgressBar : StaticWidget, IRangedValueProvider<float>
    {
        /// <summary>
        /// Null until Default is first read; the setter can replace it, and assigning null makes
        /// the next read rebuild it.
        /// </summary>
        private static ProgressBar p_default;

        /// <summary>
        /// Backing for the explicit MinValueChanged and MaxValueChanged events, so the EmptyValue
        /// and FullValue setters can raise them.
        /// </summary>
        private event EventHandler<ValueChangedEventArgs<float>> e_minValueChanged;
        private event EventHandler<ValueChangedEventArgs<float>> e_maxValueChanged;

        /// <summary>
        /// The default widget.
        /// </summary>
        public static ProgressBar Default
        {
            get
            {
                // Built with null so it copies nothing and Default does not recurse through the
                // parameterless constructor. The filled part is a plain white, centre-only slice
                // with UV management off, filling left to right across the full height.
                if (p_default == null)
                {
                    p_default = new ProgressBar(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.ProgressNineSlice.Flags = NineSliceFlags.Center;
                    p_default.ProgressNineSlice.CenterSprite.CopyFrom(new Sprite(null, Color.White, Vector2.Zero, Rect.Zero));
                    p_default.ProgressSpriteUVs.Enabled = false;
                    p_default.Fill.HorizontalFillMode = HorizontalFillMode.LeftToRight;
                    p_default.Fill.VerticalFillMode = VerticalFillMode.AlwaysFull;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        /// <summary>
        /// The nine-slice showing the filled part of the bar.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetNineSlice ProgressNineSlice { get; }

        /// <summary>
        /// The fill rect provider.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public FilledRectProvider Fill { get; }

        /// <summary>
        /// Manages <see cref="ISprite"/> UVs based on the fill rect.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetSpriteUVManager ProgressSpriteUVs { get; }

        /// <summary>
        /// Raised by the Value setter with the old and new values, and only when they differ.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;
        /// <summary>
        /// Invoked when the <see cref="EmptyValue"/> is changed.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<float>> IRangedValueProvider<float>.MinValueChanged
        {
            add
            {
                e_minValueChanged += value;
            }
            remove
            {
                e_minValueChanged -= value;
            }
        }
        /// <summary>
        /// Invoked when the <see cref="FullValue"/> is changed.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<float>> IRangedValueProvider<float>.MaxValueChanged
        {
            add
            {
                e_maxValueChanged += value;
            }
            remove
            {
                e_maxValueChanged -= value;
            }
        }

        /// <summary>
        /// The value indicating how full the bar is.
        /// </summary>
        [Serialize(Optional = true)]
        public float Value
        {
            get
            {
                return p_value;
            }
            set
            {
                // Uses float.Equals, so setting NaN when NaN is already stored raises nothing. The
                // value is stored as given, with no clamping to EmptyValue or FullValue.
                if (!value.Equals(p_value))
                {
                    var old = p_value;
                    p_value = value;
                    ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(old, value));
                }
            }
        }

        /// <summary>
        /// The value of <see cref="Value"/> representing 0% full
        /// </summary>
        [Serialize(Optional = true)]
        public float EmptyValue
        {
            get
            {
                return p_emptyValue;
            }
            set
            {
                if (!value.Equals(p_emptyValue))
                {
                    var old = p_emptyValue;
                    p_emptyValue = value;
                    e_minValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(old, value));
                }
            }
        }
        /// <summary>
        /// Reading MinValue through the interface returns EmptyValue; there is no separate minimum,
        /// and likewise MaxValue returns FullValue.
        /// </summary>
        float IRangedValueProvider<float>.MinValue => EmptyValue;

        /// <summary>
        /// The value of <see cref="Value"/> representing 100% full.
        /// </summary>
        [Serialize(Optional = true)]
        public float FullValue
        {
            get
            {
                return p_fullValue;
            }
            set
            {
                if (!value.Equals(p_fullValue))
                {
                    var old = p_fullValue;
                    p_fullValue = value;
                    e_maxValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(old, value));
                }
            }
        }
        float IRangedValueProvider<float>.MaxValue => FullValue;

        private float p_value;
        private float p_emptyValue;
        /// <summary>
        /// A new bar has a range of 0 to 1 and a Value of 0 until settings are copied into it.
        /// </summary>
        private float p_fullValue = 1;

        /// <summary>
        /// Creates a new progress bar with `copySettingsFrom`.
        /// </summary>
        /// <param name="copySettingsFrom">The widget to copy settings from, or null.</param>
        public ProgressBar(ProgressBar copySettingsFrom) : base(null)
        {
            // Order matters: ProgressNineSlice is placed in Fill's rect, and the UV manager reads
            // both the progress slice's rect and Fill's rect, so each must exist before the next.
            // Fill is given the bar itself as well as the base nine-slice.
            Fill = new FilledRectProvider(NineSlice, this);
            ProgressNineSlice = new WidgetNineSlice(Fill);
            Components.Add(ProgressNineSlice);
            ProgressSpriteUVs = new WidgetSpriteUVManager(ProgressNineSlice.RectProvider, Fill.RectProvider, ProgressNineSlice.CenterSprite, false);
            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }
        /// <summary>
        /// Creates a new progress bar with <see cref="Default"/>.
        /// </summary>
        public ProgressBar() : this(Default) { }

        public void CopySettingsFrom(ProgressBar other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            // Value is copied before EmptyValue and FullValue. Each setter raises its own event
            // only if the copied value differs from this bar's current one.
            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                ProgressNineSlice.CopySettingsFrom(other.ProgressNineSlice);
                ProgressSpriteUVs.CopySettingsFrom(other.ProgressSpriteUVs);
                Fill.CopySettingsFrom(other.Fill);
                Value = other.Value;
                EmptyValue = other.EmptyValue;
                FullValue = other.FullValue;
            });
        }
    }
}
