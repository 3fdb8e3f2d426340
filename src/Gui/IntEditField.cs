using System;
using System.Globalization;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Input;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    /// <summary>
    /// Integer edit field widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class IntEditField : TextEditField
    {
        #region Settings

        /// <summary>
        /// The default IntEditField widget.
        /// </summary>
        static IntEditField p_default = null;

        /// <summary>
        /// The default IntEditField widget.
        /// </summary>
        /// <value>The default.</value>
        public new static IntEditField Default
        {
            get
            {
                // Create default settings?
                if (p_default == null)
                {
                    p_default = new IntEditField(null);
                    p_default.CopySettingsFrom(TextEditField.DefaultSingleLine);
                    // Limits typing to signed integer characters; parsing in OnTextChanged still
                    // rejects badly formed input.
                    p_default.TextEditController.CharFilter = CharFilters.SignedInteger;
                }

                // Return default style
                return p_default;
            }

            set
            {
                p_default = value;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The current value.
        /// </summary>
        int _value;

        /// <summary>
        /// The minimum value.
        /// </summary>
        int p_minValue = int.MinValue;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [Serialize]
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The equality test runs before clamping, so assigning an out-of-range value after
                // the range has shrunk still clamps and updates; assigning the current value does
                // nothing and raises no event.
                if (value != _value)
                {
                    int oldvalue = _value;
                    // The clamped value, not the requested one, is stored, displayed and reported;
                    // setting 500 with MaxValue 100 stores 100 and raises ValueChanged with 100.
                    _value = Mathx.Clamp(value, MinValue, MaxValue);
                    // Setting Text raises TextChanged, which re-parses the same number; since it
                    // equals _value by then, no second ValueChanged is raised.
                    Text = _value.ToString(CultureInfo.CurrentCulture);
                    ValueChanged?.Invoke(this, new Events.ValueChangedEventArgs<int>(oldvalue, _value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        [Serialize]
        public int MinValue
        {
            get
            {
                return p_minValue;
            }
            set
            {
                p_minValue = value;
                // Re-clamps the current value into the new range; if MinValue is set above
                // MaxValue, the result depends on Mathx.Clamp.
                Value = Mathx.Clamp(Value, MinValue, MaxValue);
            }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        [Serialize]
        public int MaxValue
        {
            get
            {
                return p_maxValue;
            }
            set
            {
                p_maxValue = value;
                // Same re-clamp as MinValue, so shrinking the range can raise ValueChanged.
                Value = Mathx.Clamp(Value, MinValue, MaxValue);
            }
        }

        /// <summary>
        /// The maximum value.
        /// </summary>
        int p_maxValue = int.MaxValue;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when value changed.
        /// </summary>
        public event EventHandler<Events.ValueChangedEventArgs<int>> ValueChanged;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="IntEditField"/> class.
        /// </summary>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="IntEditField.Default"/>.</param>
        public IntEditField(IntEditField copySettingsFrom)
            : base(null)
        {
            // Hook events
            TextChanged += OnTextChanged;
            // Hooked before settings are copied so the value text is already tracked when
            // CopySettingsFrom sets Value.
            FocusController.Defocused += OnDefocused;

            // Copy settings
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }

            // Initial value
            Text = _value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntEditField"/> class.
        /// </summary>
        public IntEditField() : this(Default)
        {
        }

        #endregion

        #region Clone

        /// <summary>
        /// Copies all settings from another widget.
        /// </summary>
        /// <param name="other">The other IntEditField.</param>
        /// <exception cref="ArgumentNullException">other;The other IntEditField is <c>null</c>.</exception>
        public void CopySettingsFrom(IntEditField other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DoCopySettingsFrom(
                base.CopySettingsFrom,
                other,
                () =>
                {
                    // Value is copied after the limits, so this field's old range cannot clamp it.
                    MinValue = other.MinValue;
                    MaxValue = other.MaxValue;
                    Value = other.Value;
                });
        }

        #endregion

        #region TextEdit

        /// <summary>
        /// Text Changed Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnTextChanged(object sender, Events.ValueChangedEventArgs<string> e)
        {
            // Text that does not parse, such as a lone minus sign while typing, leaves _value
            // unchanged; the field shows that text until it loses focus.
            if (int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int temp))
            {
                // In-range typing updates the value at once, but the shown text is not rewritten
                // to the clamped number until defocus.
                int v = Mathx.Clamp(temp, MinValue, MaxValue);
                if (v != _value)
                {
                    int oldv = _value;
                    _value = v;
                    ValueChanged?.Invoke(this, new Events.ValueChangedEventArgs<int>(oldv, v));
                }
            }
        }

        /// <summary>
        /// Defocused Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnDefocused(object sender, EventArgs e)
        {
            // Throws away any unparsable or out-of-range text and shows the stored value again.
            Text = _value.ToString(CultureInfo.CurrentCulture);
        }

        #endregion
    }
}
