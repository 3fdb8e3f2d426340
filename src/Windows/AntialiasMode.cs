namespace Ixmeno.Windows;

/// <summary>
/// Multisample antialiasing of the back buffer: the number of samples a pixel.
/// </summary>
public enum AntialiasMode
{
    None,
    X2,
    X4,
    X8,
}
