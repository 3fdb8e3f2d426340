namespace Ixmeno.Gui.Components.Hierarchy;

/// <summary>
/// A parent that can bring one of its children in front of the others.
/// </summary>
public interface IChildRaiseable
{
    void RaiseToFront(IChildWidget child);
}
