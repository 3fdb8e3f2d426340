using System;
using System.Globalization;
using Ixmeno.Input;
using Ixmeno.Events;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A type of <see cref="TextEditField"/> intended to accept only unsigned integers for its input.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ULongEditField : TextEditField
{
  #region Static Properties

  /// <summary>
  /// Built on first read of Default; assigning null to Default makes the next read build it again.
  /// </summary>
  private static ULongEditField p_default;

  /// <summary>
  /// The default <see cref="ULongEditField"/> values.
  /// </summary>
  public static ULongEditField Default
  {
    get
    {
      if (p_default == null)
      {
        p_default = new ULongEditField(null);
        // DefaultSingleLine is a TextEditField, so this calls the TextEditField overload of
        // CopySettingsFrom instead of this class's own.
        p_default.CopySettingsFrom(DefaultSingleLine);
        // A minus sign can still be typed; ulong.TryParse then fails and the value does not
        // change.
        p_default.TextEditController.CharFilter = CharFilters.SignedInteger;
      }
      return p_default;
    }

    set => p_default = value;
  }

  #endregion

  #region Value and Text

  /// <summary>
  /// An event called whenever the <see cref="Value"/> is changed.
  /// </summary>
  public event EventHandler<ValueChangedEventArgs<ulong>> ValueChanged;

  /// <summary>
  /// The current value of this <see cref="ULongEditField"/>.
  /// </summary>
  [Serialize]
  public ulong Value
  {
    get => _value;
    set
    {
      // The comparison uses the value before clamping, so setting an out-of-range value that
      // clamps to the current value still rewrites Text and raises ValueChanged with equal old and
      // new values.
      if (value != _value)
      {
        var prevValue = _value;
        _value = Mathx.Clamp(value, MinValue, MaxValue);
        // Writing Text raises OnTextChanged, which parses back the same value and so raises no
        // second event.
        Text = _value.ToString(CultureInfo.CurrentCulture);
        ValueChanged?.Invoke(this, new ValueChangedEventArgs<ulong>(prevValue, _value));
      }
    }
  }

  private ulong _value;

  /// <summary>
  /// Gets or sets the minimum allowed value for <see cref="Value"/>.
  /// </summary>
  [Serialize]
  public ulong MinValue
  {
    get => p_minValue;
    set
    {
      p_minValue = value;
      // Goes through Value, so the text and ValueChanged update when the new bound moves the
      // current value.
      Value = Mathx.Clamp(Value, MinValue, MaxValue);
    }
  }

  private ulong p_minValue;

  /// <summary>
  /// Gets or sets the maximum allowed value for <see cref="Value"/>.
  /// </summary>
  [Serialize]
  public ulong MaxValue
  {
    get => p_maxValue;
    set
    {
      p_maxValue = value;
      Value = Mathx.Clamp(Value, MinValue, MaxValue);
    }
  }

  /// <summary>
  /// Starts at ulong.MaxValue, so a new field accepts the whole ulong range.
  /// </summary>
  private ulong p_maxValue = ulong.MaxValue;

  #endregion

  #region Construction

  /// <summary>
  /// Constructs a new <see cref="ULongEditField"/> by copying settings from the given <see cref="ULongEditField"/>
  /// instance.
  /// </summary>
  /// <param name="copySettingsFrom">
  /// The <see cref="ULongEditField"/> whose settings should be copied into this new
  /// <see cref="ULongEditField"/>, or <c>null</c> to leave all values to their defaults.
  /// </param>
  public ULongEditField(ULongEditField copySettingsFrom) : base(null)
  {
    TextChanged += OnTextChanged;
    FocusController.Defocused += OnDefocused;

    if (copySettingsFrom != null)
    {
      CopySettingsFrom(copySettingsFrom);
    }
    // Shows the starting value even when nothing was copied, for example "0" for a field built
    // with null.
    Text = _value.ToString(CultureInfo.CurrentCulture);
  }

  /// <summary>
  /// Constructs a new <see cref="ULongEditField"/> with the default values.
  /// </summary>
  public ULongEditField() : this(Default)
  {
  }

  /// <summary>
  /// Copies the settings from the given <see cref="ULongEditField"/> into this <see cref="ULongEditField"/>.
  /// </summary>
  /// <param name="other">The <see cref="ULongEditField"/> being copied from.</param>
  public void CopySettingsFrom(ULongEditField other)
  {
    if (other == null)
      throw new ArgumentNullException(nameof(other));
    DoCopySettingsFrom(base.CopySettingsFrom, other,
      () => {
        // Value is copied after the bounds, so this field's old bounds cannot clamp it.
        MinValue = other.MinValue;
        MaxValue = other.MaxValue;
        Value = other.Value;
      });
  }

  #endregion

  #region Events

  private void OnTextChanged(object sender, ValueChangedEventArgs<string> e)
  {
    // Text that does not parse, such as empty text or a value beyond ulong.MaxValue, leaves Value
    // unchanged; OnDefocused then puts the last value back into the text.
    if (ulong.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var newValue))
    {
      // Worked example: with MaxValue 100, typing "250" sets Value to 100 while the text still
      // shows "250" until focus leaves.
      var clampedValue = Mathx.Clamp(newValue, MinValue, MaxValue);
      if (clampedValue != _value)
      {
        var prevValue = _value;
        _value = clampedValue;
        ValueChanged?.Invoke(this, new ValueChangedEventArgs<ulong>(prevValue, clampedValue));
      }
    }
  }

  private void OnDefocused(object sender, EventArgs e)
  {
    // On focus loss the text is rewritten from the stored value, which drops unparseable input and
    // shows clamped results.
    Text = _value.ToString(CultureInfo.CurrentCulture);
  }

  #endregion
}
