/*
 * Gives app states a base implementation of IAppState in which each interface member is
 * implemented explicitly and forwards to a protected virtual method of the same name. Derived
 * states override only the hooks they need. Every default does nothing, returns null or returns
 * false.
 */
namespace Ixmeno.Application;

public class AppState : IAppState
{
    bool IAppState.KeepInLimbo => KeepInLimbo();
    bool IAppState.AlwaysUpdate => AlwaysUpdate();

    void IAppState.Pushed() => Pushed();
    void IAppState.Popped() => Popped();
    void IAppState.PushedDelayed() => PushedDelayed();
    void IAppState.PoppedDelayed() => PoppedDelayed();
    void IAppState.ActivatedDelayed() => ActivatedDelayed();
    void IAppState.DeactivatedDelayed() => DeactivatedDelayed();
    void IAppState.Input(Action inputParent) => this.Input(inputParent);
    void IAppState.Draw(Action drawParent) => Draw(drawParent);
    void IAppState.Update(Action updateParent) => Update(updateParent);
    Windows.Cursor IAppState.GetCursor(Func<Windows.Cursor> getParentCursor) => GetCursor(getParentCursor);
    string IAppState.GetDebugText(Func<string> getParentDebugText) => GetDebugText(getParentDebugText);

    protected virtual void Pushed() {}
    protected virtual void Popped() {}
    protected virtual void PushedDelayed() {}
    protected virtual void PoppedDelayed() {}
    protected virtual void ActivatedDelayed() {}
    protected virtual void DeactivatedDelayed() {}
    /// <summary>
    /// The default ignores inputParent, and Draw and Update likewise ignore their delegates; an
    /// override that wants the passed-in behaviour to run must invoke the delegate itself.
    /// </summary>
    protected virtual void Input(Action inputParent) {}
    protected virtual void Draw(Action drawParent) {}
    protected virtual void Update(Action updateParent) {}
    protected virtual Windows.Cursor? GetCursor(Func<Windows.Cursor?> getParentCursor) => null;
    protected virtual string? GetDebugText(Func<string?> getParentDebugText) => null;
    protected virtual bool KeepInLimbo() => false;
    protected virtual bool AlwaysUpdate() => false;
}
