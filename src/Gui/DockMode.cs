namespace Ixmeno.Gui;

/// <summary>
/// The edge of the remaining space that a docked child takes.
/// </summary>
public enum DockMode
{
    Left,
    Top,
    Right,
    Bottom
}
