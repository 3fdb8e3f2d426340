using Ixmeno.Events;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// A selection in a text: SelectionBegin stays where the selection started and SelectionEnd is
/// the caret. Equal ends select nothing and only place the caret. Both are kept within the text
/// when it changes.
/// </summary>
public class TextSelectionProvider
{
    int p_selectionBegin;
    int p_selectionEnd;

    public event EventHandler<TextSelectionEventArgs>? SelectionChanged;

    public TextSelectionProvider(IModifiableTextProvider textProvider)
    {
        if(textProvider == null)
            throw new ArgumentNullException(nameof(textProvider));
        TextProvider = textProvider;
        TextProvider.TextChanged += OnTextChanged;
    }

    /// <summary>
    /// The text the selection is in.
    /// </summary>
    public IModifiableTextProvider TextProvider { get; }

    public int SelectionBegin => p_selectionBegin;

    /// <summary>
    /// The caret: the character index the caret stands before.
    /// </summary>
    public int SelectionEnd => p_selectionEnd;

    /// <summary>
    /// The first selected index.
    /// </summary>
    public int SelectionStart => Math.Min(p_selectionBegin, p_selectionEnd);

    public int SelectionLength => Math.Abs(p_selectionEnd - p_selectionBegin);

    public string SelectedText => TextProvider.Text.Substring(SelectionStart, SelectionLength);

    /// <summary>
    /// Sets both ends, clamped to the text.
    /// </summary>
    public void SetSelection(int begin, int end)
    {
        int length = TextProvider.Text.Length;
        begin = Math.Clamp(begin, 0, length);
        end = Math.Clamp(end, 0, length);
        if(begin != p_selectionBegin || end != p_selectionEnd)
        {
            var args = new TextSelectionEventArgs(p_selectionBegin, p_selectionEnd, begin, end);
            p_selectionBegin = begin;
            p_selectionEnd = end;
            SelectionChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Selects nothing and puts the caret before the character at index.
    /// </summary>
    public void PutCaretAt(int index) => SetSelection(index, index);

    public void PutCaretAtEndOfText() => PutCaretAt(TextProvider.Text.Length);

    void OnTextChanged(object? sender, ValueChangedEventArgs<string> e) => SetSelection(p_selectionBegin, p_selectionEnd);
}
