using System.Runtime.InteropServices;
using Ixmeno.Input;
using Ixmeno.Input.Null;
using Ixmeno.Windows;

namespace Ixmeno.Platforms.Null;

/// <summary>
/// Platform with no devices: its input managers report idle input unless a filter injects values,
/// and its system info has only what the runtime knows, with no physical core count and no video
/// adapter.
/// </summary>
public class NullPlatform : Platform
{
    public override InputManager CreateInputManager(Window window) => new NullInputManager();

    public override SystemInfo GetSystemInfo() => new SystemInfo(
        RuntimeInformation.OSDescription,
        RuntimeInformation.OSArchitecture.ToString(),
        Environment.OSVersion.VersionString,
        RuntimeInformation.ProcessArchitecture.ToString(),
        Environment.ProcessorCount,
        0,
        (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
        "none",
        0,
        null,
        null);
}
