namespace Ixmeno.Gui;

/// <summary>
/// Whether a widget under the mouse keeps the widgets behind it from receiving the mouse.
/// </summary>
public enum InputBlockMode
{
    /// <summary>
    /// Blocks only when one of the widget's components reacted to the mouse.
    /// </summary>
    Auto,
    /// <summary>
    /// Blocks wherever the widget is, even where nothing of it reacts or is drawn.
    /// </summary>
    Always
}
