namespace Ixmeno.Gui.Quick.WidgetTypes.Parents;

/// <summary>
/// Pops the layout pushed last when disposed, closing a using block around a region's contents.
/// </summary>
public sealed class LayoutPopper : IDisposable
{
	private readonly IQuickGui _gui;

	public LayoutPopper(IQuickGui gui)
	{
		_gui = gui ?? throw new ArgumentNullException(nameof(gui));
	}

	public void Dispose()
		=> _gui.PopLayout();
}
