namespace Ixmeno.Application;

/// <summary>
/// When the task returned by a push completes: at the pop itself, at the next state flush after it,
/// or once the popped state has left limbo.
/// </summary>
public enum PopTaskMode
{
    Immediate = 0,
    EndOfFrame,
    AfterLimbo,
}
