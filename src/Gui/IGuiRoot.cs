using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Input;
using Ixmeno.Windows;

namespace Ixmeno.Gui;

/// <summary>
/// The top of a widget tree: converts between UI units and pixels, holds the mouse location in UI
/// units, floating drop targets and the one-time callbacks run before the next input or draw pass.
/// </summary>
public interface IGuiRoot : IWidgetParent, IFrameEvents
{
    IChildWidget RootWidget { get; }
    Vector2 UIMouseLocation { get; }
    float UIScale { get; }
    Cursor Cursor { get; set; }
    IInputFilter InputFilter { get; set; }

    /// <summary>
    /// Raised at the end of each input pass, once every widget has handled the frame's input.
    /// </summary>
    event EventHandler<EventArgs> OutputRetrievable;

    void AddDropTarget(IChildWidget dropTarget);
    bool RemoveDropTarget(IChildWidget dropTarget);

    void AddOneTimePreDrawCallback(GuiRootCallback callback, int callOrder = 0);
    void AddOneTimePreInputCallback(GuiRootCallback callback, int callOrder = 0);
    void AddOneTimePreInputOrDrawCallback(GuiRootCallback callback, int callOrder = 0);

    float TransformToPixels(float ui);
    Rect TransformToPixels(Rect uiRect);
    float TransformToUI(float pixel);
    Rect TransformToUI(Rect pixelRect);

    void OnDragAndDropStarted(Widget source, Widget target, object data);
    void OnDragAndDropMoved(Widget source, Widget target, object data);
    void OnDragAndDropCompleted(Widget source, Widget target, object data);
    void OnDragAndDropCanceled(Widget source, object data);
    void OnDragAndDropEnded(Widget source, Widget target, object data);
}
