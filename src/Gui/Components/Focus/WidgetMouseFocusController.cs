using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Focus;

/// <summary>
/// A focus controller driven by the left mouse button: a press on the widget can take the focus,
/// and a press anywhere else can give it up.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetMouseFocusController : WidgetFocusController
{
    bool _isMouseOver;
    bool _ignoreCurrentPress;

    /// <summary>
    /// True to take the focus when the mouse is pressed on the widget.
    /// </summary>
    [Serialize(Optional = true)]
    public bool EnableClickInsideToFocus { get; set; }

    /// <summary>
    /// True to give the focus up when the mouse is pressed outside the widget.
    /// </summary>
    [Serialize(Optional = true)]
    public bool EnableClickOutsideToDefocus { get; set; }

    public WidgetMouseFocusController(FocusedWidgetManager manager) : base(manager)
    {
        Focused += OnFocused;
    }

    public void CopySettingsFrom(WidgetMouseFocusController other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        EnableClickInsideToFocus = other.EnableClickInsideToFocus;
        EnableClickOutsideToDefocus = other.EnableClickOutsideToDefocus;
    }

    protected override void OnComponentActivated() => Widget!.AfterFrameInput += OnAfterFrameInput;

    protected override void OnComponentDeactivated()
    {
        Widget!.AfterFrameInput -= OnAfterFrameInput;
        _isMouseOver = false;
        base.OnComponentDeactivated();
    }

    protected internal override bool OnMouseEntered(ref bool childReacted) => OnMouseStayed(ref childReacted);

    /// <summary>
    /// The mouse reaches the components only while no other widget in front took it, so a press
    /// here is a press inside the widget, also when one of the widget's own parts reacted to it.
    /// </summary>
    protected internal override bool OnMouseStayed(ref bool childReacted)
    {
        _isMouseOver = true;
        if(EnableClickInsideToFocus && App.Mouse.LeftButton.WasPressed)
            RequestFocus();
        return false;
    }

    protected internal override void OnMouseLeft() => _isMouseOver = false;

    /// <summary>
    /// The press that gave the focus, e.g. one that opened a menu away from the mouse, must not
    /// take it away again in the same frame.
    /// </summary>
    void OnFocused(object? sender, EventArgs e) => _ignoreCurrentPress = App.Mouse.LeftButton.WasPressed;

    /// <summary>
    /// True while the mouse counts as inside the widget for click-outside checks.
    /// </summary>
    protected virtual bool IsMouseInside() => _isMouseOver;

    /// <summary>
    /// Runs once the mouse has been routed, so a press on the widget itself was already seen.
    /// </summary>
    void OnAfterFrameInput(object? sender, EventArgs e)
    {
        if(_ignoreCurrentPress)
        {
            _ignoreCurrentPress = false;
            return;
        }
        if(EnableClickOutsideToDefocus && IsFocused && App.Mouse.LeftButton.WasPressed && !IsMouseInside())
            RelinquishFocus();
    }
}
