namespace Ixmeno.Windows;

/// <summary>
/// What one iteration of the application's main loop asks of the window; the default is a normal
/// frame.
/// </summary>
public struct ApplicationMainIterationResult
{
    /// <summary>
    /// True when no new frame was drawn, so the window should not present.
    /// </summary>
    public bool DontPresent { get; init; }
}
