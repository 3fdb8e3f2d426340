/*
 * Keeps a float in step with the text of a single-line edit field. Typed text updates the number
 * as soon as it parses, clamped to MinValue..MaxValue, while assigning Value or leaving the field
 * rewrites the text from the number. Typing and assigning Value both raise ValueChanged with the
 * old and new numbers. Instances copy range, value and text settings from Default unless built
 * with null.
 */
using System;
using System.Globalization;
using Ixmeno.Events;
using Ixmeno.Input;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    [ReflectiveSerialization(Explicit = true)]
    public class FloatEditField : TextEditField
    {
        private static FloatEditField p_default;

        public static FloatEditField Default
        {
            get
            {
                // Built on first read with the null constructor, since the parameterless
                // constructor reads Default again.
                if (p_default == null)
                {
                    p_default = new FloatEditField(null);
                    p_default.CopySettingsFrom(DefaultSingleLine);
                    p_default.TextEditController.CharFilter = CharFilters.SignedDecimal;
                }

                return p_default;
            }
            set => p_default = value;
        }

        public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;

        private float _value;

        [Serialize]
        public float Value
        {
            get => _value;
            set
            {
                if (!value.Equals(_value))
                {
                    float oldValue = _value;
                    _value = Mathx.Clamp(value, MinValue, MaxValue);
                    // _value is written before Text, so any TextChanged this raises compares the
                    // parsed text with the new number rather than the old one.
                    Text = _value.ToString(CultureInfo.CurrentCulture);

                    ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(oldValue, _value));
                }
            }
        }

        [Serialize]
        public float MinValue
        {
            get => p_minValue;
            set
            {
                p_minValue = value;
                Value = Mathx.Clamp(Value, MinValue, MaxValue);
            }
        }

        [Serialize]
        public float MaxValue
        {
            get => p_maxValue;
            set
            {
                p_maxValue = value;
                Value = Mathx.Clamp(Value, MinValue, MaxValue);
            }
        }

        /// <summary>
        /// The full float range, so nothing is clamped until a bound is set.
        /// </summary>
        private float p_minValue = float.MinValue;
        private float p_maxValue = float.MaxValue;

        public FloatEditField(FloatEditField copySettingsFrom) : base(null)
        {
            TextChanged += OnTextChanged;
            FocusController.Defocused += OnDefocused;

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }

            Text = _value.ToString(CultureInfo.CurrentCulture);
        }

        public FloatEditField() : this(Default)
        {
        }

        public void CopySettingsFrom(FloatEditField other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                // Value is copied after the range, so this field's old range cannot clamp it.
                MinValue = other.MinValue;
                MaxValue = other.MaxValue;
                Value = other.Value;
            });
        }

        private void OnTextChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // Text that does not parse, such as a lone '-' while typing, leaves the number
            // unchanged.
            if (float.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out float value))
            {
                // Text is not rewritten here: with MaxValue 10, typing 15 keeps showing 15 while
                // Value is 10, until OnDefocused replaces it.
                float temp = Mathx.Clamp(value, MinValue, MaxValue);
                if (!temp.Equals(_value))
                {
                    float oldValue = _value;
                    _value = temp;
                    ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(oldValue, temp));
                }
            }
        }

        private void OnDefocused(object sender, EventArgs e)
        {
            // Replaces partial or out-of-range text with the stored, clamped number.
            Text = _value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
