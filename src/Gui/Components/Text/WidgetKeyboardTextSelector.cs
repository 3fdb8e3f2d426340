using Ixmeno.Geometry;
using Ixmeno.Input;
using Ixmeno.Serialization;
using Ixmeno.Timing;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Moves the caret with the keyboard: to the next and previous character, up and down a line, to
/// the start and end of the line, and selects all. Holding AppendSelectionKey moves only the caret
/// end, extending the selection. A held movement key repeats. The keys are read past the root's
/// input filter, which hides them from the rest of the interface.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetKeyboardTextSelector : WidgetComponent, TextEditField.IInputFilterSuppressor
{
    readonly TextSelectionProvider _selection;
    readonly WidgetTextRenderer _textRenderer;
    readonly Repeater _repeater = new Repeater(Time.Zero, Time.Zero);
    InputButton? _repeatingKey;
    bool _suppressInputFiltering;

    // The default keys are looked up on first read, so a selector can be made without an input
    // manager.
    InputButton? p_appendSelectionKey;
    InputButton? p_beginKey;
    InputButton? p_endKey;
    InputButton? p_nextKey;
    InputButton? p_prevKey;
    InputButton? p_upKey;
    InputButton? p_downKey;
    InputButton? p_selectAllKey;

    /// <summary>
    /// How long a movement key is held before it repeats.
    /// </summary>
    [Serialize(Optional = true)]
    public Time HoldInitialRepeatInterval { get; set; } = 0.5f;

    /// <summary>
    /// The time between repeats after the first one.
    /// </summary>
    [Serialize(Optional = true)]
    public Time HoldRepeatInterval { get; set; } = 0.05f;

    /// <summary>Held to extend the selection (Shift).</summary>
    public InputButton AppendSelectionKey
    {
        get => p_appendSelectionKey ??= App.Keyboard[Key.ViShift];
        set => p_appendSelectionKey = value;
    }

    /// <summary>To the start of the line (Home).</summary>
    public InputButton BeginKey
    {
        get => p_beginKey ??= App.Keyboard[Key.ViHome];
        set => p_beginKey = value;
    }

    /// <summary>To the end of the line (End).</summary>
    public InputButton EndKey
    {
        get => p_endKey ??= App.Keyboard[Key.ViEnd];
        set => p_endKey = value;
    }

    /// <summary>To the next character (Right).</summary>
    public InputButton NextKey
    {
        get => p_nextKey ??= App.Keyboard[Key.ViRightArrow];
        set => p_nextKey = value;
    }

    /// <summary>To the previous character (Left).</summary>
    public InputButton PrevKey
    {
        get => p_prevKey ??= App.Keyboard[Key.ViLeftArrow];
        set => p_prevKey = value;
    }

    /// <summary>Up a line (Up).</summary>
    public InputButton UpKey
    {
        get => p_upKey ??= App.Keyboard[Key.ViUpArrow];
        set => p_upKey = value;
    }

    /// <summary>Down a line (Down).</summary>
    public InputButton DownKey
    {
        get => p_downKey ??= App.Keyboard[Key.ViDownArrow];
        set => p_downKey = value;
    }

    /// <summary>Selects the whole text (Ctrl+A, or Cmd+A where that is the platform's key).</summary>
    public InputButton SelectAllKey
    {
        get => p_selectAllKey ??= App.Keyboard.CreateHotkey(Key.ViPlatformCmdCtrl, Key.ViA);
        set => p_selectAllKey = value;
    }

    bool TextEditField.IInputFilterSuppressor.SuppressInputFiltering => _suppressInputFiltering;

    public WidgetKeyboardTextSelector(TextSelectionProvider selection, WidgetTextRenderer textRenderer)
    {
        if(selection == null)
            throw new ArgumentNullException(nameof(selection));
        if(textRenderer == null)
            throw new ArgumentNullException(nameof(textRenderer));
        _selection = selection;
        _textRenderer = textRenderer;
    }

    public void CopySettingsFrom(WidgetKeyboardTextSelector other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        HoldInitialRepeatInterval = other.HoldInitialRepeatInterval;
        HoldRepeatInterval = other.HoldRepeatInterval;
        p_appendSelectionKey = other.p_appendSelectionKey;
        p_beginKey = other.p_beginKey;
        p_endKey = other.p_endKey;
        p_nextKey = other.p_nextKey;
        p_prevKey = other.p_prevKey;
        p_upKey = other.p_upKey;
        p_downKey = other.p_downKey;
        p_selectAllKey = other.p_selectAllKey;
    }

    protected override void OnComponentActivated() => Widget!.BeforeFrameInput += OnBeforeFrameInput;

    protected override void OnComponentDeactivated()
    {
        Widget!.BeforeFrameInput -= OnBeforeFrameInput;
        _repeatingKey = null;
    }

    /// <summary>
    /// Runs before the mouse is routed, so the parent sees the moved caret within the same frame.
    /// </summary>
    void OnBeforeFrameInput(object? sender, EventArgs e)
    {
        _suppressInputFiltering = true;
        try
        {
            bool append = AppendSelectionKey.IsDown;
            if(SelectAllKey.WasPressed)
                _selection.SetSelection(0, _selection.TextProvider.Text.Length);

            InputButton? pressedKey = null;
            foreach(InputButton key in new[] { NextKey, PrevKey, UpKey, DownKey, BeginKey, EndKey })
            {
                if(key.WasPressed)
                {
                    pressedKey = key;
                    break;
                }
            }

            Time now = App.Clock.Time;
            if(pressedKey != null)
            {
                // Only the key pressed last repeats; the first tick after the reset notes the time.
                _repeatingKey = pressedKey;
                _repeater.InitialInterval = HoldInitialRepeatInterval;
                _repeater.RepeatInterval = HoldRepeatInterval;
                _repeater.Reset();
                _repeater.Tick(now);
                Move(pressedKey, append);
            }
            else if(_repeatingKey != null)
            {
                if(!_repeatingKey.IsDown)
                    _repeatingKey = null;
                else if(_repeater.Tick(now))
                    Move(_repeatingKey, append);
            }
        }
        finally
        {
            _suppressInputFiltering = false;
        }
    }

    void Move(InputButton key, bool append)
    {
        int caret = _selection.SelectionEnd;
        bool hasSelection = _selection.SelectionLength > 0;
        int target;
        if(key == NextKey)
            // Without Shift, a selection collapses to its end instead of moving past it.
            target = !append && hasSelection ? _selection.SelectionStart + _selection.SelectionLength : caret + 1;
        else if(key == PrevKey)
            target = !append && hasSelection ? _selection.SelectionStart : caret - 1;
        else if(key == UpKey || key == DownKey)
        {
            // The caret nearest to the same x half a line above or below.
            Rect caretRect = _textRenderer.GetCaretRect(caret);
            float y = key == UpKey ? caretRect.Top - caretRect.Height / 2 : caretRect.Bottom + caretRect.Height / 2;
            target = _textRenderer.GetCaretIndexAtPoint(new Vector2(caretRect.X, y));
        }
        else if(key == BeginKey)
            target = _textRenderer.GetLineCaretRange(caret).first;
        else
            target = _textRenderer.GetLineCaretRange(caret).last;

        if(append)
            _selection.SetSelection(_selection.SelectionBegin, target);
        else
            _selection.PutCaretAt(target);
    }
}
