/*
 * Event data that collects appended debug text in order, skipping null, and returns it
 * concatenated.
 */
using System.Text;

namespace Ixmeno.Application;

public class DebugTextEventArgs : EventArgs
{
    private readonly StringBuilder _sb = new();

    public void AppendDebugText(string? text) => _sb.Append(text);
    public string GetDebugText() => _sb.ToString();
}
