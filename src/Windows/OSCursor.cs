namespace Ixmeno.Windows;

/// <summary>
/// A built-in operating system cursor.
/// </summary>
public enum OSCursor
{
    /// <summary>The usual arrow.</summary>
    Default,
    /// <summary>The text insertion bar.</summary>
    IBeam,
    /// <summary>The pointing hand over links and buttons.</summary>
    Hand,
    /// <summary>The busy indicator.</summary>
    Wait,
    /// <summary>Crosshairs.</summary>
    Cross,
}
