/*
 * Each test builds its own GuiHarness, which takes over App's input and director and gives them
 * back when disposed. The test adds widgets to the harness root and drives them frame by frame
 * with clicks, held keys and typed characters. It then reads text, selection, caret rectangles,
 * sizes and values. The "App" collection runs these tests one at a time because they replace App's
 * subsystems.
 */
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Graphics.Text;
using Ixmeno.Input;
using Xunit;

namespace Ixmeno.Tests.Gui;

[Collection("App")]
public class TextTests
{
	[Fact]
	public void TheTextRendererSizesItselfToItsLinesAndPutsCaretsBetweenCharacters()
	{
		using var h = new GuiHarness();
		var label = new Label { Text = "ab\ncde", Rect = new Rect(10, 20, 200, 100) };
		label.TextRenderer.HAlignment = HAlignment.Left;
		label.TextRenderer.VAlignment = VAlignment.Top;
		label.TextRenderer.Padding = new Borders(3);
		h.Root.AddChild(label);
		// The desired size is 54 by 38: the longer line "cde" is 3 × 16 = 48 wide and the two
		// lines are 32 high, and the padding adds 3 on each side.
		h.Frame();
		// The Null font's characters are as wide and as high as the font size, 16.
		Assert.Equal(new Vector2(54, 38), new Vector2(label.TextRenderer.DesiredScreenWidth, label.TextRenderer.DesiredScreenHeight));
		// Caret 2 ends the first line, after "ab": x is 10 + 3 padding + 32, and y is 20 + 3.
		Assert.Equal(new Rect(13 + 32, 23, 0, 16), label.TextRenderer.GetCaretRect(2));
		// In "ab\ncde" index 4 falls between "c" and "d", so the caret is one character into the
		// second line, 16 lower.
		Assert.Equal(new Rect(13 + 16, 39, 0, 16), label.TextRenderer.GetCaretRect(4));
		// An index past the end is clamped to the end of the text, 6.
		Assert.Equal(label.TextRenderer.GetCaretRect(6), label.TextRenderer.GetCaretRect(60));

		label.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
		label.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		// No frame runs in between, so the rect takes the desired size as soon as auto-sizing is
		// enabled.
		Assert.Equal(new Rect(10, 20, 54, 38), label.ScreenRect);
	}

	[Fact]
	public void TypingGoesThroughTheFilterAndKeysMoveAndExtendTheSelection()
	{
		using var h = new GuiHarness();
		var field = new TextEditField(TextEditField.Style.SingleLine) { Rect = new Rect(0, 0, 200, 28) };
		h.Root.AddChild(field);
		h.Click(100, 14);
		// The single-line field drops the newline.
		h.Type("hello\nworld");
		Assert.Equal("helloworld", field.Text);
		h.Type("\b");
		Assert.Equal("helloworl", field.Text);

		h.Frame(InputButtonID.ViKeyShift, InputButtonID.ViKeyHome);
		Assert.Equal("helloworl", field.TextSelection.SelectedText);
		h.Frame(InputButtonID.ViKeyEnd);
		h.Frame(InputButtonID.ViKeyShift);
		h.Frame(InputButtonID.ViKeyShift, InputButtonID.ViKeyLeftArrow);
		h.Frame();
		Assert.Equal("l", field.TextSelection.SelectedText);
		// The typed "d" replaces the selected "l".
		h.Type("d");
		Assert.Equal("helloword", field.Text);
		h.Ctrl(InputButtonID.ViKeyA);
		Assert.Equal(9, field.TextSelection.SelectionLength);
	}

	[Fact]
	public void PastedTextGoesThroughTheNumberFieldsFilter()
	{
		using var h = new GuiHarness();
		var text = new TextEditField(TextEditField.Style.SingleLine) { Rect = new Rect(0, 0, 200, 28) };
		var number = new IntEditField { Rect = new Rect(0, 40, 200, 28) };
		h.Root.AddChild(text);
		h.Root.AddChild(number);
		h.Click(100, 14);
		h.Type("a-1b2");
		h.Ctrl(InputButtonID.ViKeyA);
		h.Ctrl(InputButtonID.ViKeyC);

		h.Click(100, 54);
		h.Ctrl(InputButtonID.ViKeyA);
		h.Ctrl(InputButtonID.ViKeyV);
		// Pasting keeps only what the integer field accepts, so "a-1b2" gives "-12".
		Assert.Equal("-12", number.Text);
		Assert.Equal(-12, number.Value);
		h.Type(".5");
		Assert.Equal("-125", number.Text);
	}

	[Fact]
	public void NumberFieldsCopyAValueTheirOldRangeWouldClamp()
	{
		using var h = new GuiHarness();
		var floats = new FloatEditField { MaxValue = 1 };
		// The copied value 5 is not clamped to the receiving field's old maximum of 1.
		floats.CopySettingsFrom(new FloatEditField { MaxValue = 10, Value = 5 });
		Assert.Equal(5f, floats.Value);
		var ints = new IntEditField { MaxValue = 1 };
		ints.CopySettingsFrom(new IntEditField { MaxValue = 10, Value = 5 });
		Assert.Equal(5, ints.Value);
		var ulongs = new ULongEditField { MaxValue = 1 };
		ulongs.CopySettingsFrom(new ULongEditField { MaxValue = 10, Value = 5 });
		Assert.Equal(5ul, ulongs.Value);
	}

	[Fact]
	public void ASingleLineFieldScrollsBackWhenItsTextGetsShorter()
	{
		using var h = new GuiHarness();
		var field = new TextEditField(TextEditField.Style.SingleLine) { Rect = new Rect(0, 0, 200, 28) };
		h.Root.AddChild(field);
		h.Click(100, 14);
		h.Type("abcdefghijklmnopqrstuvwxyz");
		h.Frame();
		// The 26 characters are 416 wide, more than the 200-wide field, so it scrolls to keep the
		// caret near its right edge.
		Assert.InRange(field.StateEnabledTextRenderer.GetCaretRect(26).X, 180, 200);
		h.Type("\b\b\b\b\b\b\b\b");
		h.Frame();
		Assert.InRange(field.StateEnabledTextRenderer.GetCaretRect(18).X, 180, 200);
		h.Ctrl(InputButtonID.ViKeyA);
		h.Type("\b");
		h.Frame();
		Assert.Equal(0, field.HorizontalScrollBar.Value);
	}
}
