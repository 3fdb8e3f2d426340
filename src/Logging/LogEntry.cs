/*
 * Pairs a logged line of text with its LogTypes kind; ToString yields only the text.
 */
namespace Ixmeno.Logging;

public class LogEntry
{
    public string Text { get; }

    public LogTypes LogType { get; }

    public LogEntry(string text, LogTypes logType)
    {
        Text = text;
        LogType = logType;
    }

    public override string ToString() => Text;
}
