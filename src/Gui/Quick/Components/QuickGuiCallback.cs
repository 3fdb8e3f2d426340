namespace Ixmeno.Gui.Quick.Components;

/// <summary>
/// Declares a quick gui; called once per phase each frame.
/// </summary>
public delegate void QuickGuiCallback(QuickGui gui);
