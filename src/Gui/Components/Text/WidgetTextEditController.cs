using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Edits the text of a selection with the characters typed on the keyboard: each one replaces the
/// selection, or goes in at the caret, after passing the CharFilter; backspace and delete remove
/// the selection or the character before or after the caret. The caret ends up after the change.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTextEditController : WidgetComponent
{
    const char Backspace = '\b';
    const char Delete = '\u007f';

    /// <summary>
    /// Replaces or drops each typed or pasted character; null lets every character through.
    /// </summary>
    public CharFilter? CharFilter { get; set; }

    internal TextSelectionProvider TextSelection { get; }

    public WidgetTextEditController(TextSelectionProvider textSelection)
    {
        if(textSelection == null)
            throw new ArgumentNullException(nameof(textSelection));
        TextSelection = textSelection;
    }

    public void CopySettingsFrom(WidgetTextEditController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        CharFilter = other.CharFilter;
    }

    protected override void OnComponentActivated() => Widget!.BeforeFrameInput += OnBeforeFrameInput;

    protected override void OnComponentDeactivated() => Widget!.BeforeFrameInput -= OnBeforeFrameInput;

    /// <summary>
    /// Puts the text in place of the selection, less the characters the filter drops.
    /// </summary>
    internal void InsertText(string text)
    {
        var filtered = new System.Text.StringBuilder(text.Length);
        foreach(char c in text)
        {
            char? result = CharFilter != null ? CharFilter(c) : c;
            if(result.HasValue)
                filtered.Append(result.Value);
        }
        if(filtered.Length > 0 || TextSelection.SelectionLength > 0)
            Replace(TextSelection.SelectionStart, TextSelection.SelectionLength, filtered.ToString());
    }

    /// <summary>
    /// The typed characters are taken from the keyboard's queue, which the root's input filter
    /// does not hide. Line breaks come as carriage returns; other control characters are ignored.
    /// </summary>
    void OnBeforeFrameInput(object? sender, EventArgs e)
    {
        var keyboard = App.Keyboard;
        while(keyboard.TypedCharacterCount > 0)
        {
            char c = keyboard.DequeueTypedChar();
            int start = TextSelection.SelectionStart;
            int length = TextSelection.SelectionLength;
            if(c == Backspace)
            {
                if(length > 0)
                    Replace(start, length, "");
                else if(start > 0)
                    Replace(start - 1, 1, "");
            }
            else if(c == Delete)
            {
                if(length > 0)
                    Replace(start, length, "");
                else if(start < TextSelection.TextProvider.Text.Length)
                    Replace(start, 1, "");
            }
            else if(c == '\r')
                InsertText("\n");
            else if(!char.IsControl(c) || c is '\n' or '\t')
                InsertText(c.ToString());
        }
    }

    void Replace(int start, int length, string insert)
    {
        IModifiableTextProvider provider = TextSelection.TextProvider;
        provider.Text = provider.Text.Remove(start, length).Insert(start, insert);
        // Clamped to the text, which the provider may have shortened.
        TextSelection.PutCaretAt(start + insert.Length);
    }
}
