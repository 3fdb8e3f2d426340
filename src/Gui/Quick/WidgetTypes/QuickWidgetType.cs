namespace Ixmeno.Gui.Quick.WidgetTypes;

/// <summary>
/// A widget type that builds its widgets with a delegate.
/// </summary>
public sealed class QuickWidgetType<TWidget> : IQuickWidgetType<TWidget> where TWidget : Widget
{
	private readonly Func<TWidget> _create;

	public QuickWidgetType(Func<TWidget> create, bool joinsLayout = true)
	{
		_create = create ?? throw new ArgumentNullException(nameof(create));
		JoinsLayout = joinsLayout;
	}

	public bool JoinsLayout { get; }

	public TWidget CreateWidget()
		=> _create();
}
