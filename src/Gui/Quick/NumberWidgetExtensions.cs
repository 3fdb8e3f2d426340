/*
 * Numeric edit fields for the eleven types byte through ulong, float, double and decimal. Each
 * type has two overloads: a ref overload that updates the caller's variable and a by-value
 * overload that returns the possibly changed value. Every overload passes a formatter, a parse
 * delegate and a character filter to one generic helper, which acts according to the GUI's current
 * phase. In declaration it shows the value as text unless the field has focus. In output it writes
 * parsed text back to the value once focus is gone, and Enter drops focus.
 */
using Ixmeno.Gui.Quick.Components;
using Ixmeno.Gui.Quick.WidgetTypes;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Input;

namespace Ixmeno.Gui.Quick;

public static class NumberWidgetExtensions
{
	/// <summary>
	/// Has the same shape as the built-in TryParse(string, out T) methods, so method groups such as
	/// int.TryParse bind to it directly.
	/// </summary>
	private delegate bool TryParseFunc<TNum>(string text, out TNum value);

	public static void ByteEditField(this IQuickGui gui, ref byte value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<byte>(gui, ref value, v => v.ToString(), byte.TryParse, CharFilters.UnsignedInteger, modifiers);
	/// <summary>
	/// The by-value parameter is a local copy that the helper may overwrite, so the caller gets
	/// back either the original or the committed value.
	/// </summary>
	public static byte ByteEditField(this IQuickGui gui, byte value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<byte>(gui, ref value, v => v.ToString(), byte.TryParse, CharFilters.UnsignedInteger, modifiers);
		return value;
	}

	public static void SByteEditField(this IQuickGui gui, ref sbyte value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<sbyte>(gui, ref value, v => v.ToString(), sbyte.TryParse, CharFilters.SignedInteger, modifiers);
	public static sbyte SByteEditField(this IQuickGui gui, sbyte value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<sbyte>(gui, ref value, v => v.ToString(), sbyte.TryParse, CharFilters.SignedInteger, modifiers);
		return value;
	}

	public static void Int16EditField(this IQuickGui gui, ref short value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<short>(gui, ref value, v => v.ToString(), short.TryParse, CharFilters.SignedInteger, modifiers);
	public static short Int16EditField(this IQuickGui gui, short value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<short>(gui, ref value, v => v.ToString(), short.TryParse, CharFilters.SignedInteger, modifiers);
		return value;
	}

	public static void UInt16EditField(this IQuickGui gui, ref ushort value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<ushort>(gui, ref value, v => v.ToString(), ushort.TryParse, CharFilters.UnsignedInteger, modifiers);
	public static ushort UInt16EditField(this IQuickGui gui, ushort value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<ushort>(gui, ref value, v => v.ToString(), ushort.TryParse, CharFilters.UnsignedInteger, modifiers);
		return value;
	}

	public static void Int32EditField(this IQuickGui gui, ref int value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<int>(gui, ref value, v => v.ToString(), int.TryParse, CharFilters.SignedInteger, modifiers);
	public static int Int32EditField(this IQuickGui gui, int value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<int>(gui, ref value, v => v.ToString(), int.TryParse, CharFilters.SignedInteger, modifiers);
		return value;
	}

	public static void UInt32EditField(this IQuickGui gui, ref uint value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<uint>(gui, ref value, v => v.ToString(), uint.TryParse, CharFilters.UnsignedInteger, modifiers);
	public static uint UInt32EditField(this IQuickGui gui, uint value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<uint>(gui, ref value, v => v.ToString(), uint.TryParse, CharFilters.UnsignedInteger, modifiers);
		return value;
	}

	public static void Int64EditField(this IQuickGui gui, ref long value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<long>(gui, ref value, v => v.ToString(), long.TryParse, CharFilters.SignedInteger, modifiers);
	public static long Int64EditField(this IQuickGui gui, long value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<long>(gui, ref value, v => v.ToString(), long.TryParse, CharFilters.SignedInteger, modifiers);
		return value;
	}

	public static void UInt64EditField(this IQuickGui gui, ref ulong value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<ulong>(gui, ref value, v => v.ToString(), ulong.TryParse, CharFilters.UnsignedInteger, modifiers);
	public static ulong UInt64EditField(this IQuickGui gui, ulong value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<ulong>(gui, ref value, v => v.ToString(), ulong.TryParse, CharFilters.UnsignedInteger, modifiers);
		return value;
	}

	/// <summary>
	/// Round-trip "R" formatting makes the displayed text parse back to the same float, so
	/// re-parsing an unfocused field does not drift the value and trigger an invalidation.
	/// </summary>
	public static void SingleEditField(this IQuickGui gui, ref float value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<float>(gui, ref value, v => v.ToString("R"), float.TryParse, CharFilters.SignedDecimal, modifiers);
	public static float SingleEditField(this IQuickGui gui, float value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<float>(gui, ref value, v => v.ToString("R"), float.TryParse, CharFilters.SignedDecimal, modifiers);
		return value;
	}

	public static void DoubleEditField(this IQuickGui gui, ref double value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<double>(gui, ref value, v => v.ToString("R"), double.TryParse, CharFilters.SignedDecimal, modifiers);
	public static double DoubleEditField(this IQuickGui gui, double value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<double>(gui, ref value, v => v.ToString("R"), double.TryParse, CharFilters.SignedDecimal, modifiers);
		return value;
	}

	public static void DecimalEditField(this IQuickGui gui, ref decimal value, params IQuickWidgetModifier<TextEditField>[] modifiers)
		=> NumberEditField<decimal>(gui, ref value, v => v.ToString(), decimal.TryParse, CharFilters.SignedDecimal, modifiers);
	public static decimal DecimalEditField(this IQuickGui gui, decimal value, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		NumberEditField<decimal>(gui, ref value, v => v.ToString(), decimal.TryParse, CharFilters.SignedDecimal, modifiers);
		return value;
	}
	
	/// <summary>
	/// Declaration and output are separate calls that reach the same widget through
	/// NumberEditFieldType.Instance and the same modifiers, so both phases must receive identical
	/// modifiers.
	/// </summary>
	private static void NumberEditField<TNum>(IQuickGui gui, ref TNum value, Func<TNum, string> formatFunc, TryParseFunc<TNum> tryParse, CharFilter charFilter, IQuickWidgetModifier<TextEditField>[] modifiers) where TNum : IEquatable<TNum>
	{
		switch(gui.Phase)
		{
			case QuickGuiPhase.Declaration:
				var textEdit = gui.DeclareWidget(NumberEditFieldType.Instance, modifiers);
				// The filter is reassigned on every declaration, so the widget always uses the
				// filter chosen by the overload that declared it.
				textEdit.TextEditController.CharFilter = charFilter;
				// While the field is focused its text is left alone, so the user's in-progress
				// typing is not replaced by the formatted value each pass.
				if(!textEdit.FocusController.IsFocused)
					textEdit.Text = formatFunc(value);
				break;
			case QuickGuiPhase.Output:
				if(gui.TryRetrieveWidget(NumberEditFieldType.Instance, out var retrievedTextEdit, modifiers))
				{
					// Enter is only checked while the field has focus, and dropping focus here
					// lets the commit check below run in the same pass.
					if(retrievedTextEdit.FocusController.IsFocused)
					{
						// The input filter is cleared only for the Enter check and then restored,
						// so the check runs with no filter in place and other input is not
						// affected.
						var oldInputFilter = App.Input.InputFilter;
						App.Input.InputFilter = null;
						var enterPressed = App.Keyboard.HotkeyPressed(Key.ViEnter, true);
						App.Input.InputFilter = oldInputFilter;
						if(enterPressed)
							retrievedTextEdit.FocusController.RelinquishFocus();
					}
					// A commit needs focus gone, a successful parse and a different value. Text
					// that fails to parse leaves the value unchanged. For example, "300" in a byte
					// field fails byte.TryParse, so the old byte stays, and the next declaration
					// rewrites the text because the field is unfocused.
					if(!retrievedTextEdit.FocusController.IsFocused && tryParse(retrievedTextEdit.Text, out var actualValue) && !actualValue.Equals(value))
					{
						value = actualValue;
						// This runs only when the value really changed, so passes with unchanged
						// values never call it.
						gui.InvalidateFutureRetrievals();
					}
				}
				break;
			default:
				// Any phase other than declaration or output is rejected.
				throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
		}

	}
}
