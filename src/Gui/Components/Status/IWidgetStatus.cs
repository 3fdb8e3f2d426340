namespace Ixmeno.Gui.Components.Status;

/// <summary>
/// The activation state a parent passes on to its children. "Self" values are the node's own
/// switches; the others include every ancestor.
/// </summary>
public interface IWidgetStatus
{
    bool SelfActive { get; }
    bool IsInputActive { get; }
    bool SelfInputActive { get; }
    bool IsRenderingActive { get; }
    bool IsSelfRenderingActive { get; }

    event EventHandler<EventArgs> SelfActivated;
    event EventHandler<EventArgs> SelfDeactivated;
    event EventHandler<EventArgs> InputActivated;
    event EventHandler<EventArgs> InputDeactivated;
    event EventHandler<EventArgs> SelfInputActivated;
    event EventHandler<EventArgs> SelfInputDeactivated;
    event EventHandler<EventArgs> RenderingActivated;
    event EventHandler<EventArgs> RenderingDeactivated;
    event EventHandler<EventArgs> SelfRenderingActivated;
    event EventHandler<EventArgs> SelfRenderingDeactivated;
}
