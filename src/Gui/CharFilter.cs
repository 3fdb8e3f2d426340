namespace Ixmeno.Gui;

/// <summary>
/// Looks at a typed character and gives the character to insert, or null to drop it.
/// </summary>
public delegate char? CharFilter(char c);
