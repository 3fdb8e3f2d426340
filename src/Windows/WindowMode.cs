namespace Ixmeno.Windows;

/// <summary>
/// How a window is shown.
/// </summary>
public enum WindowMode
{
    /// <summary>A window the user cannot resize.</summary>
    FixedWindow,
    /// <summary>A window the user can resize.</summary>
    ResizableWindow,
    /// <summary>A borderless window covering the monitor at its desktop resolution.</summary>
    BorderlessFullScreen,
    /// <summary>Exclusive use of the monitor at the full-screen resolution.</summary>
    ExclusiveFullScreen,
}
