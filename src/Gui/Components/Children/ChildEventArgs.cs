namespace Ixmeno.Gui.Components.Children;

/// <summary>
/// Carries the child that was added or removed.
/// </summary>
public class ChildEventArgs<T> : EventArgs
{
    public T Child { get; }

    public ChildEventArgs(T child) => Child = child;
}
