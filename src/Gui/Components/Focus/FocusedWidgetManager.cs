namespace Ixmeno.Gui.Components.Focus;

/// <summary>
/// Holds which of its focus controllers has the focus: at most one at a time. A controller that
/// requests the focus takes it from the one that had it.
/// </summary>
public class FocusedWidgetManager
{
    /// <summary>
    /// The controller that has the focus, or null.
    /// </summary>
    public WidgetFocusController? FocusedController { get; private set; }

    /// <summary>
    /// Gives the focus to the controller, or to nobody for null. The old controller is told first.
    /// </summary>
    internal void SetFocusedController(WidgetFocusController? controller)
    {
        if(controller == FocusedController)
            return;
        WidgetFocusController? oldController = FocusedController;
        FocusedController = controller;
        oldController?.RaiseDefocused();
        controller?.RaiseFocused();
    }
}
