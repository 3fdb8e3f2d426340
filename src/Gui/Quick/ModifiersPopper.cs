namespace Ixmeno.Gui.Quick;

/// <summary>
/// Pops the modifiers of one push when disposed.
/// </summary>
public readonly struct ModifiersPopper : IDisposable
{
	private readonly IQuickGui? _gui;
	private readonly int _count;

	public ModifiersPopper(IQuickGui? gui, int count)
	{
		_gui = gui;
		_count = count;
	}

	public void Dispose()
		=> _gui?.PopModifiers(_count);
}
