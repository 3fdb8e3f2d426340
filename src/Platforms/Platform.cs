using Ixmeno.Input;
using Ixmeno.Windows;

namespace Ixmeno.Platforms;

/// <summary>
/// The operating-system side of the application: creates the backends that depend on it and
/// describes the machine.
/// </summary>
public abstract class Platform
{
    /// <summary>
    /// Creates a new input manager that reads the devices of the given window.
    /// </summary>
    public abstract InputManager CreateInputManager(Window window);

    /// <summary>
    /// Describes the machine, or returns null when it is not known.
    /// </summary>
    public abstract SystemInfo? GetSystemInfo();
}
