using System.IO;
using System.Text;

namespace Ixmeno.Logging;

/// <summary>
/// The engine log. Every entry goes into History, which the developer console shows, and is also
/// written to the process console, so a run without a window still shows its log.
/// </summary>
public static class Logger
{
    public static LogHistory History { get; } = new();

    public static void Log(string text)
    {
        Add(text, LogTypes.Info);
    }

    /// <summary>
    /// Returns a writer whose every written line becomes one entry of the given type.
    /// </summary>
    public static TextWriter CreateLogInputWriter(LogTypes logType)
    {
        return new LogInputWriter(logType);
    }

    private static void Add(string text, LogTypes logType)
    {
        if (text == null) throw new ArgumentNullException(nameof(text));

        if (logType is LogTypes.Error or LogTypes.ScriptOutputError)
            Console.Error.WriteLine(text);
        else
            Console.WriteLine(text);

        History.Add(new LogEntry(text, logType));
    }

    /// <summary>
    /// Collects written text and logs it a line at a time; a '\r' before the '\n' is dropped.
    /// Flush and Dispose log an unfinished line as well.
    /// </summary>
    private sealed class LogInputWriter : TextWriter
    {
        private readonly LogTypes _logType;
        private readonly StringBuilder _line = new();

        public LogInputWriter(LogTypes logType)
        {
            _logType = logType;
        }

        public override Encoding Encoding => Encoding.Unicode;

        public override void Write(char value)
        {
            if (value == '\n')
            {
                if (_line.Length > 0 && _line[^1] == '\r')
                    _line.Length--;
                EmitLine();
            }
            else
            {
                _line.Append(value);
            }
        }

        public override void Flush()
        {
            if (_line.Length > 0)
                EmitLine();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Flush();
            base.Dispose(disposing);
        }

        private void EmitLine()
        {
            string text = _line.ToString();
            _line.Clear();
            Add(text, _logType);
        }
    }
}
