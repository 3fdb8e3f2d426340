namespace Ixmeno.Windows;

/// <summary>
/// Whether presenting a frame waits for the monitor's vertical blank.
/// </summary>
public enum VSyncMode
{
    Off,
    On,
}
