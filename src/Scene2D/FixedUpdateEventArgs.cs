using Ixmeno.Timing;

namespace Ixmeno.Scene2D;

/// <summary>
/// Event data for a scene component's fixed update step, with the updater that runs the steps.
/// </summary>
public class FixedUpdateEventArgs : EventArgs
{
    public FixedUpdater FixedUpdater { get; }
    public SceneRoot Root { get; }

    public FixedUpdateEventArgs(FixedUpdater fixedUpdater, SceneRoot root)
    {
        FixedUpdater = fixedUpdater;
        Root = root;
    }
}
