namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// A change of a text selection: its begin (the fixed end) and its end (the caret), before and
/// after.
/// </summary>
public class TextSelectionEventArgs : EventArgs
{
    public int OldSelectionBegin { get; }
    public int OldSelectionEnd { get; }
    public int NewSelectionBegin { get; }
    public int NewSelectionEnd { get; }

    public TextSelectionEventArgs(int oldSelectionBegin, int oldSelectionEnd, int newSelectionBegin, int newSelectionEnd)
    {
        OldSelectionBegin = oldSelectionBegin;
        OldSelectionEnd = oldSelectionEnd;
        NewSelectionBegin = newSelectionBegin;
        NewSelectionEnd = newSelectionEnd;
    }
}
