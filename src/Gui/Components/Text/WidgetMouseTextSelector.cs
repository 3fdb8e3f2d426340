using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Selects text with the mouse: a press puts the caret at the mouse, and dragging with the button
/// held moves the caret end of the selection along.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetMouseTextSelector : WidgetComponent
{
    readonly TextSelectionProvider _selection;
    readonly WidgetTextRenderer _textRenderer;

    /// <summary>
    /// Raised every frame of a drag selection, after the selection followed the mouse.
    /// </summary>
    public event EventHandler<EventArgs>? SelectingText;

    public bool IsDragSelecting { get; private set; }

    public WidgetMouseTextSelector(TextSelectionProvider selection, WidgetTextRenderer textRenderer)
    {
        if(selection == null)
            throw new ArgumentNullException(nameof(selection));
        if(textRenderer == null)
            throw new ArgumentNullException(nameof(textRenderer));
        _selection = selection;
        _textRenderer = textRenderer;
    }

    public void CopySettingsFrom(WidgetMouseTextSelector other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
    }

    /// <summary>
    /// A component switched on by the press that focused the widget missed that press, so a held
    /// button over the text starts the selection here.
    /// </summary>
    protected override void OnComponentActivated()
    {
        if(App.Mouse.LeftButton.IsDown && _textRenderer.RectProvider.ScreenRect.Contains(Root!.UIMouseLocation))
            BeginDragSelecting();
    }

    protected override void OnComponentDeactivated() => StopDragSelecting();

    protected internal override bool OnMouseEntered(ref bool childReacted) => OnMouseStayed(ref childReacted);

    /// <summary>
    /// Does not report a reaction, so the widget's input state still shows it hovered.
    /// </summary>
    protected internal override bool OnMouseStayed(ref bool childReacted)
    {
        if(!childReacted && App.Mouse.LeftButton.WasPressed)
            BeginDragSelecting();
        return false;
    }

    void BeginDragSelecting()
    {
        _selection.PutCaretAt(_textRenderer.GetCaretIndexAtPoint(Root!.UIMouseLocation));
        if(!IsDragSelecting)
        {
            IsDragSelecting = true;
            Widget!.AfterFrameInput += OnAfterFrameInput;
        }
    }

    void StopDragSelecting()
    {
        if(IsDragSelecting)
        {
            IsDragSelecting = false;
            Widget!.AfterFrameInput -= OnAfterFrameInput;
        }
    }

    void OnAfterFrameInput(object? sender, EventArgs e)
    {
        if(!App.Mouse.LeftButton.IsDown)
        {
            StopDragSelecting();
            return;
        }
        _selection.SetSelection(_selection.SelectionBegin, _textRenderer.GetCaretIndexAtPoint(Root!.UIMouseLocation));
        SelectingText?.Invoke(this, EventArgs.Empty);
    }
}
