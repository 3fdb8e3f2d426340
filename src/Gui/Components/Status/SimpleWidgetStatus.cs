/*
 * Reports an active flag and an input flag fixed at construction. Input counts as active only when
 * both flags are set, and rendering follows the active flag alone. The event accessors are empty,
 * so handlers are never stored or called.
 */
namespace Ixmeno.Gui.Components.Status;

/// <summary>
/// A status fixed at construction, such as a GUI root's. It never changes, so there is never a
/// change to report and subscriptions are dropped.
/// </summary>
public class SimpleWidgetStatus : IWidgetStatus
{
    readonly bool _active;
    readonly bool _inputActive;

    public SimpleWidgetStatus(bool active, bool inputActive)
    {
        _active = active;
        _inputActive = inputActive;
    }

    public bool SelfActive => _active;
    /// <summary>
    /// Built with (false, true), SelfInputActive is true but IsInputActive is false, because the
    /// node itself is inactive.
    /// </summary>
    public bool IsInputActive => _active && _inputActive;
    public bool SelfInputActive => _inputActive;
    public bool IsRenderingActive => _active;
    public bool IsSelfRenderingActive => _active;

    /// <summary>
    /// Each add and remove discards its handler: the values cannot change, so no event would ever
    /// be raised.
    /// </summary>
    event EventHandler<EventArgs> IWidgetStatus.SelfActivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.SelfDeactivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.InputActivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.InputDeactivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.SelfInputActivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.SelfInputDeactivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.RenderingActivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.RenderingDeactivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.SelfRenderingActivated { add { } remove { } }
    event EventHandler<EventArgs> IWidgetStatus.SelfRenderingDeactivated { add { } remove { } }
}
