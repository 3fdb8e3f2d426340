namespace Ixmeno.Logging;

/// <summary>
/// The kind of a log entry, which decides how the console shows it.
/// </summary>
public enum LogTypes
{
    Info,
    Error,
    ScriptInput,
    ScriptOutput,
    ScriptOutputError,
}
