using Ixmeno.Graphics;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Gui.Quick.WidgetTypes;
using Ixmeno.Input;

namespace Ixmeno.Gui.Quick;

/// <summary>
/// Labels, buttons, images, text fields and scroll bars for quick guis. Each call declares its
/// widget in the Declaration phase and reads it back in the Output phase.
/// </summary>
public static class WidgetExtensions
{
	private static readonly QuickWidgetType<Label> LabelType = new(() =>
	{
		var label = new Label();
		label.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		return label;
	});
	private static readonly QuickWidgetType<Button> ButtonType = new(() =>
	{
		var button = new Button();
		button.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
		button.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		return button;
	});
	private static readonly QuickWidgetType<ImageButton> ImageButtonType = new(() =>
	{
		var button = new ImageButton();
		button.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
		button.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		return button;
	});
	private static readonly QuickWidgetType<Image> ImageType = new(() =>
	{
		var image = new Image();
		image.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		return image;
	});
	private static readonly QuickWidgetType<ScrollBar> HorizontalScrollBarType = new(() => new ScrollBar(ScrollBar.Direction.Horizontal));
	/// <summary>
	/// One type per style, so a field is only reused for a field of the same style.
	/// </summary>
	private static readonly QuickWidgetType<TextEditField>[] TextEditFieldTypes = Enum.GetValues<TextEditField.Style>()
		.Select(style => new QuickWidgetType<TextEditField>(() => new TextEditField(style)))
		.ToArray();

	public static void Label(this IQuickGui gui, string text, params IQuickWidgetModifier<Label>[] modifiers)
	{
		if(gui.Phase == QuickGuiPhase.Declaration)
			gui.DeclareWidget(LabelType, modifiers).Text = text;
		else
			gui.TryRetrieveWidget(LabelType, out _, modifiers);
	}

	/// <summary>
	/// True in the Output phase of the frame in which the button was clicked.
	/// </summary>
	public static bool Button(this IQuickGui gui, string text)
	{
		if(gui.Phase == QuickGuiPhase.Declaration)
		{
			gui.DeclareWidget(ButtonType).Text = text;
			return false;
		}
		return gui.TryRetrieveWidget(ButtonType, out var button) && button.WasClicked;
	}

	/// <inheritdoc cref="Button"/>
	public static bool ImageButton(this IQuickGui gui, string text, ISprite sprite)
	{
		if(gui.Phase == QuickGuiPhase.Declaration)
		{
			var button = gui.DeclareWidget(ImageButtonType);
			button.Text = text;
			button.ImageSprite.CopySpriteFrom(sprite);
			return false;
		}
		return gui.TryRetrieveWidget(ImageButtonType, out var retrievedButton) && retrievedButton.WasClicked;
	}

	public static void Image(this IQuickGui gui, ISprite sprite, params IQuickWidgetModifier<Image>[] modifiers)
	{
		if(gui.Phase == QuickGuiPhase.Declaration)
			gui.DeclareWidget(ImageType, modifiers).Sprite.CopySpriteFrom(sprite);
		else
			gui.TryRetrieveWidget(ImageType, out _, modifiers);
	}

	/// <summary>
	/// Returns the text, changed once an edit is committed: when the field loses focus, or on
	/// Enter in a single-line field. While the field has focus, the text typed so far is kept.
	/// </summary>
	public static string TextEditField(this IQuickGui gui, TextEditField.Style style, string text, params IQuickWidgetModifier<TextEditField>[] modifiers)
	{
		var widgetType = TextEditFieldTypes[(int)style];
		switch(gui.Phase)
		{
			case QuickGuiPhase.Declaration:
				var field = gui.DeclareWidget(widgetType, modifiers);
				if(!field.FocusController.IsFocused)
					field.Text = text;
				return text;
			case QuickGuiPhase.Output:
				if(!gui.TryRetrieveWidget(widgetType, out var retrievedField, modifiers))
					return text;
				if(retrievedField.FocusController.IsFocused && (style == Gui.TextEditField.Style.SingleLine || style == Gui.TextEditField.Style.SingleLinePassword))
				{
					// As in the number fields, the input filter is lifted just to see Enter.
					var oldInputFilter = App.Input.InputFilter;
					App.Input.InputFilter = null;
					var enterPressed = App.Keyboard.HotkeyPressed(Key.ViEnter, true);
					App.Input.InputFilter = oldInputFilter;
					if(enterPressed)
						retrievedField.FocusController.RelinquishFocus();
				}
				if(!retrievedField.FocusController.IsFocused && retrievedField.Text != text)
				{
					gui.InvalidateFutureRetrievals();
					return retrievedField.Text;
				}
				return text;
			default:
				throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
		}
	}

	/// <summary>
	/// Returns the value, changed in the Output phase when the bar was moved.
	/// </summary>
	public static float HorizontalScrollBar(this IQuickGui gui, float value, params IQuickWidgetModifier<ScrollBar>[] modifiers)
	{
		switch(gui.Phase)
		{
			case QuickGuiPhase.Declaration:
				gui.DeclareWidget(HorizontalScrollBarType, modifiers).Value = value;
				return value;
			case QuickGuiPhase.Output:
				if(gui.TryRetrieveWidget(HorizontalScrollBarType, out var bar, modifiers) && !bar.Value.Equals(value))
				{
					gui.InvalidateFutureRetrievals();
					return bar.Value;
				}
				return value;
			default:
				throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
		}
	}

	public static void HorizontalScrollBar(this IQuickGui gui, ref float value, params IQuickWidgetModifier<ScrollBar>[] modifiers)
		=> value = HorizontalScrollBar(gui, value, modifiers);
}
