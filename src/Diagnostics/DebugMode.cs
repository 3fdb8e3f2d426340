namespace Ixmeno.Diagnostics;

/// <summary>
/// What the <see cref="Application.Director"/> shows for debugging. The Director accepts only
/// declared values, so a combination of flags must be declared here to be set.
/// </summary>
[Flags]
public enum DebugMode
{
    None = 0,
    /// <summary>
    /// Draws the debug text of the subsystems and states in the top left corner each frame.
    /// </summary>
    ShowDebugText = 1,
}
