using Ixmeno.Async;
using Ixmeno.Timing;

namespace Ixmeno.Application;

/// <summary>
/// State that also counts its input, draw, update and fixed-update frames so async code can await
/// upcoming frames through the Until methods.
/// </summary>
public class AppStateEx : IAppState
{
    #region Input task
    private readonly UntilValueTaskQueue<int> _inputTasks = new();

    /// <returns>
    /// Task that waits until a new Input frame among <see cref="Input"/> invocations
    /// of this state’s children states, including input from the parent of this state.
    /// </returns>
    public Task UntilInput(int count = 1) => _inputTasks.UntilDelta(count);
    private readonly UntilValueTaskQueue<int> _afterInputTasks = new();

    /// <returns>
    /// Task that waits until a new Input frame among <see cref="Input"/> invocations
    /// of this state’s children states, including input from the parent of this state.
    /// </returns>
    public Task UntilAfterInput(int count = 1) => _afterInputTasks.UntilDelta(count);
    #endregion

    #region Draw task
    private readonly UntilValueTaskQueue<int> _drawTasks = new();

    /// <returns>
    /// Task that waits until a new Draw frame among <see cref="Draw"/> invocations
    /// of this state’s children states, including draw from the parent of this state.
    /// </returns>
    public Task UntilDraw(int count = 1) => _drawTasks.UntilDelta(count);
    private readonly UntilValueTaskQueue<int> _afterDrawTasks = new();

    /// <returns>
    /// Task that waits until a new Draw frame among <see cref="Draw"/> invocations
    /// of this state’s children states, including draw from the parent of this state.
    /// </returns>
    public Task UntilAfterDraw(int count = 1) => _afterDrawTasks.UntilDelta(count);
    #endregion

    #region Update task
    private readonly UntilValueTaskQueue<int> _updateTasks = new();

    /// <returns>
    /// Task that waits until a new Update frame among <see cref="Update"/> invocations
    /// of this state’s children states, including update from the parent of this state.
    /// </returns>
    public Task UntilUpdate(int count = 1) => _updateTasks.UntilDelta(count);
    private readonly UntilValueTaskQueue<int> _afterUpdateTasks = new();

    /// <returns>
    /// Task that waits until a new Update frame among <see cref="Update"/> invocations
    /// of this state’s children states, including update from the parent of this state.
    /// </returns>
    public Task UntilAfterUpdate(int count = 1) => _afterUpdateTasks.UntilDelta(count);
    #endregion

    #region FixedUpdate task
    public FixedUpdater FixedUpdater { get; }
    private readonly UntilValueTaskQueue<int> _fixedUpdateTasks = new();

    /// <returns>
    /// Task that waits until a new FixedUpdate frame among <see cref="FixedUpdate"/> invocations
    /// of this state’s children states, including fixed update from the parent of this state.
    /// </returns>
    public Task UntilFixedUpdate(int count = 1) => _fixedUpdateTasks.UntilDelta(count);
    private readonly UntilValueTaskQueue<int> _afterFixedUpdateTasks = new();

    /// <returns>
    /// Task that waits until a new FixedUpdate frame among <see cref="FixedUpdate"/> invocations
    /// of this state’s children states, including fixed update from the parent of this state.
    /// </returns>
    public Task UntilAfterFixedUpdate(int count = 1) => _afterFixedUpdateTasks.UntilDelta(count);
    #endregion

    /// <summary>
    /// The default interval is about 1/60 of a second, giving roughly 60 fixed updates per second
    /// of clock time.
    /// </summary>
    public AppStateEx(float fixedUpdateIntervalSeconds = 0.016666f)
    {
        FixedUpdater = new FixedUpdater((Time)fixedUpdateIntervalSeconds);
        // The delegate is cached once so each Update passes the same instance to Advance instead
        // of creating a new one every frame.
        _handleFixedUpdate = HandleFixedUpdate;
    }

    bool IAppState.KeepInLimbo => KeepInLimbo();
    bool IAppState.AlwaysUpdate => AlwaysUpdate();

    void IAppState.Pushed() => Pushed();
    void IAppState.Popped() => Popped();
    void IAppState.PushedDelayed() => PushedDelayed();
    void IAppState.PoppedDelayed() => PoppedDelayed();
    void IAppState.ActivatedDelayed() => ActivatedDelayed();
    void IAppState.DeactivatedDelayed() => DeactivatedDelayed();
    void IAppState.Input(Action inputParent)
    {
        // The cursor is cleared before each input frame, so a state must set it again during Input
        // or it reports null.
        _cursor = null;
        // The "before" counter is bumped ahead of the override so tasks awaiting UntilInput resume
        // before this frame's input work and those awaiting UntilAfterInput only after it.
        ++_inputTasks.Value;
        this.Input(inputParent);
        ++_afterInputTasks.Value;
    }
    void IAppState.Draw(Action drawParent)
    {
        ++_drawTasks.Value;
        Draw(drawParent);
        ++_afterDrawTasks.Value;
    }
    void IAppState.Update(Action updateParent)
    {
        // Fixed steps run before the regular counters and Update, so Update sees the results of
        // any fixed steps this frame; Advance may call the handler zero or several times depending
        // on accumulated clock time.
        FixedUpdater.Advance(App.Clock.DeltaTime, _handleFixedUpdate);
        ++_updateTasks.Value;
        Update(updateParent);
        ++_afterUpdateTasks.Value;
    }
    Windows.Cursor? IAppState.GetCursor(Func<Windows.Cursor?> getParentCursor)
        => GetCursor(getParentCursor);
    string? IAppState.GetDebugText(Func<string?> getParentDebugText)
        => GetDebugText(getParentDebugText);

    private readonly Action _handleFixedUpdate;
    private void HandleFixedUpdate()
    {
        // Each fixed step bumps its own pair of counters, so UntilFixedUpdate(2) waits for two
        // steps even if both happen within one frame.
        ++_fixedUpdateTasks.Value;
        FixedUpdate();
        ++_afterFixedUpdateTasks.Value;
    }

    protected virtual void Pushed() {}
    protected virtual void Popped() {}
    protected virtual void PushedDelayed() {}
    protected virtual void PoppedDelayed() {}
    protected virtual void ActivatedDelayed() {}
    protected virtual void DeactivatedDelayed() {}
    protected virtual void Input(Action inputParent) {}
    protected virtual void Draw(Action drawParent) {}
    protected virtual void Update(Action updateParent) {}
    /// <summary>
    /// Use <see cref="FixedUpdater.DeltaTime"/> instead of <see cref="App.Clock"/>.DeltaTime for frame-independent calculations.
    /// </summary>
    protected virtual void FixedUpdate() {}
    /// <summary>
    /// The default returns whatever SetStateCursor stored during the current input frame.
    /// </summary>
    protected virtual Windows.Cursor? GetCursor(Func<Windows.Cursor?> getParentCursor) => _cursor;
    protected virtual string? GetDebugText(Func<string?> getParentDebugText) => null;
    protected virtual bool KeepInLimbo() => false;
    protected virtual bool AlwaysUpdate() => false;

    #region Cursor
    private Windows.Cursor? _cursor;

    protected Windows.Cursor? GetStateCursor() => _cursor;
    protected void SetStateCursor(Windows.Cursor? cursor) => _cursor = cursor;
    #endregion
}
