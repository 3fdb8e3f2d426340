namespace Ixmeno.Gui;

/// <summary>
/// A callback a GUI root runs once, before its next input or draw pass.
/// </summary>
public delegate void GuiRootCallback(IGuiRoot root);
