namespace Ixmeno.Gui.Quick.WidgetTypes;

/// <summary>
/// The single-line fields of the number edit fields. They are kept apart from text fields, so a
/// number field is never reused for a text field or the other way round.
/// </summary>
public sealed class NumberEditFieldType : IQuickWidgetType<TextEditField>
{
	public static NumberEditFieldType Instance { get; } = new();

	private NumberEditFieldType()
	{
	}

	public bool JoinsLayout => true;

	public TextEditField CreateWidget()
		=> new TextEditField(TextEditField.Style.SingleLine);
}
