namespace Ixmeno.Gui.Quick;

/// <summary>
/// The two passes of a quick gui callback in one frame: Declaration runs before input and creates
/// or reuses the widgets, Output runs after input and reads them back.
/// </summary>
public enum QuickGuiPhase
{
	Declaration,
	Output
}
