using Ixmeno.Input;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Copies the selected text with CopyHotkey and pastes with PasteHotkey through an edit
/// controller, so pasted text passes its character filter. The engine has no access to the
/// system's clipboard, so the copied text is kept for every field of the process. The hotkeys are
/// read past the root's input filter.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTextClipboardController : WidgetComponent, TextEditField.IInputFilterSuppressor
{
    static string s_clipboardText = "";

    readonly WidgetTextEditController _editController;
    bool _suppressInputFiltering;
    InputButton? p_copyHotkey;
    InputButton? p_pasteHotkey;

    /// <summary>
    /// False to keep the text from being copied, e.g. for passwords.
    /// </summary>
    [Serialize(Optional = true)]
    public bool AllowCopy { get; set; } = true;

    /// <summary>Ctrl+C, or Cmd+C where that is the platform's key; looked up on first read.</summary>
    public InputButton CopyHotkey
    {
        get => p_copyHotkey ??= App.Keyboard.CreateHotkey(Key.ViPlatformCmdCtrl, Key.ViC);
        set => p_copyHotkey = value;
    }

    /// <summary>Ctrl+V, or Cmd+V where that is the platform's key; looked up on first read.</summary>
    public InputButton PasteHotkey
    {
        get => p_pasteHotkey ??= App.Keyboard.CreateHotkey(Key.ViPlatformCmdCtrl, Key.ViV);
        set => p_pasteHotkey = value;
    }

    bool TextEditField.IInputFilterSuppressor.SuppressInputFiltering => _suppressInputFiltering;

    public WidgetTextClipboardController(WidgetTextEditController editController)
    {
        if(editController == null)
            throw new ArgumentNullException(nameof(editController));
        _editController = editController;
    }

    public void CopySettingsFrom(WidgetTextClipboardController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        AllowCopy = other.AllowCopy;
        p_copyHotkey = other.p_copyHotkey;
        p_pasteHotkey = other.p_pasteHotkey;
    }

    protected override void OnComponentActivated() => Widget!.BeforeFrameInput += OnBeforeFrameInput;

    protected override void OnComponentDeactivated() => Widget!.BeforeFrameInput -= OnBeforeFrameInput;

    void OnBeforeFrameInput(object? sender, EventArgs e)
    {
        _suppressInputFiltering = true;
        try
        {
            TextSelectionProvider selection = _editController.TextSelection;
            if(AllowCopy && CopyHotkey.WasPressed && selection.SelectionLength > 0)
                s_clipboardText = selection.SelectedText;
            if(PasteHotkey.WasPressed && s_clipboardText.Length > 0)
                _editController.InsertText(s_clipboardText);
        }
        finally
        {
            _suppressInputFiltering = false;
        }
    }
}
