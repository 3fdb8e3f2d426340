using System.Text;
using IronPython.Hosting;
using Ixmeno.Logging;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Ixmeno.Scripting;

/// <summary>
/// Runs Python code on one IronPython engine. What the code prints reaches the Logger as
/// ScriptOutput lines and what it writes to stderr as ScriptOutputError lines; exceptions are left
/// to the caller.
/// </summary>
public class ScriptManager
{
    private readonly ScriptEngine _engine = Python.CreateEngine();
    private readonly MemoryStream _output = new();
    private readonly MemoryStream _errorOutput = new();

    public ScriptManager()
    {
        // IronPython's print writes to the stream given here, not to a TextWriter set through the
        // other overloads, so both streams are collected and handed to the Logger after each run.
        _engine.Runtime.IO.SetOutput(_output, Encoding.UTF8);
        _engine.Runtime.IO.SetErrorOutput(_errorOutput, Encoding.UTF8);
    }

    public ScriptScope CreateScope() => _engine.CreateScope();

    /// <summary>
    /// Runs the code in the scope. The output is logged even when the code throws, so lines
    /// printed before the error are not lost.
    /// </summary>
    public void ExecuteString(string code, ScriptScope scope, SourceCodeKind kind)
    {
        try
        {
            _engine.CreateScriptSourceFromString(code, kind).Execute(scope);
        }
        finally
        {
            LogOutput(_output, LogTypes.ScriptOutput);
            LogOutput(_errorOutput, LogTypes.ScriptOutputError);
        }
    }

    private static void LogOutput(MemoryStream stream, LogTypes logType)
    {
        if (stream.Length == 0)
            return;

        string text = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
        stream.SetLength(0);

        // Each line becomes an entry; disposing the writer also logs a last line without a newline.
        using TextWriter writer = Logger.CreateLogInputWriter(logType);
        writer.Write(text);
    }
}
