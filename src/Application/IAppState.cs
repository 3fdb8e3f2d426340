namespace Ixmeno.Application;

/// <summary>
/// A state run by the <see cref="Director"/>. Input, Update and Draw, and the cursor and debug text
/// lookups, form chains from the top state down: a state calls (or skips) the callback it is given
/// to hand the phase on to the state below. Pushed and Popped run at once; the Delayed hooks run
/// when the Director next applies state changes.
/// </summary>
public interface IAppState
{
    /// <summary>
    /// When true, a popped state stays in limbo, still getting the phases ahead of the stacks,
    /// until this turns false.
    /// </summary>
    bool KeepInLimbo { get; }
    /// <summary>
    /// When true, the state is updated every frame even if no state above it passed the update on.
    /// </summary>
    bool AlwaysUpdate { get; }

    void Pushed();
    void Popped();
    void PushedDelayed();
    void PoppedDelayed();
    void ActivatedDelayed();
    void DeactivatedDelayed();
    void Input(Action inputParent);
    void Draw(Action drawParent);
    void Update(Action updateParent);
    Windows.Cursor? GetCursor(Func<Windows.Cursor?> getParentCursor);
    string? GetDebugText(Func<string?> getParentDebugText);
}
