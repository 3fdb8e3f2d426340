using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixmeno.Async;
using Ixmeno.Diagnostics;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Input;
using Ixmeno.Logging;
using Ixmeno.Timing;
using Ixmeno.Windows;
using Cursor=Ixmeno.Windows.Cursor;

namespace Ixmeno.Application;

public partial class Director
{
	private class StateWrapper
	{
		public readonly IAppState AppState;
		public readonly TaskCompletionSource CompletionSource = new();
		public readonly PopTaskMode PopTaskMode;

		public bool Updated;

		public StateWrapper( IAppState state, PopTaskMode popTaskMode )
		{
			AppState = state;
			PopTaskMode = popTaskMode;
		}
	}

	private IAppState? _oldTopState;
	private IAppState? _oldTopDevState;
	private bool       _stateChanged;
	private bool       _gcQueued;

	private readonly RealTimeClock _fpsClock = new();

	private readonly Stack<StateWrapper> _stateStack    = new();
	private readonly Stack<StateWrapper> _devStateStack = new();
	private          Stack<StateWrapper> _curStateStack = new();
	private readonly List<StateWrapper>  _limboStates   = new();

	private readonly UntilValueTaskQueue<int> _inputTasks       = new();
	private readonly UntilValueTaskQueue<int> _afterInputTasks  = new();
	private readonly UntilValueTaskQueue<int> _drawTasks        = new();
	private readonly UntilValueTaskQueue<int> _afterDrawTasks   = new();
	private readonly UntilValueTaskQueue<int> _updateTasks      = new();
	private readonly UntilValueTaskQueue<int> _afterUpdateTasks = new();
	private readonly UntilValueTaskQueue<int> _newFrameTasks    = new();
	private readonly UntilValueTaskQueue<int> _endFrameTasks    = new();

	private          InputManager? _frameStepInput;
	private readonly Action        _callUpdate;
	private readonly Action        _callInput;
	private readonly Action        _callDraw;

	private DebugMode            p_debugMode;
	private GameLoopOrder        p_gameLoopOrder;

	public Director()
	{
		_callUpdate = CallUpdate;
		_callInput  = CallInput;
		_callDraw   = CallDraw;

		App.Window.Minimized += OnWindowLostFocus;
		App.Window.Restored  += OnWindowGainedFocus;
		App.Window.Closing   += OnRequestExit;
		App.Window.Closed    += OnExit;
		App.Window.Activated += OnWindowGainedFocus;
		App.Window.Deactivated += OnWindowLostFocus;
	}
	
	/// <summary>
    /// The synchronization context for use on the main game-loop thread.
    /// </summary>
    public QueueingSyncContext SynchronizationContext { get; } = new();
    
    /// <summary>
    /// Occurs when debug text is drawn 
    /// </summary>
    public event EventHandler<DebugTextEventArgs>? RetrievingDebugText;

    /// <summary>
    /// Occurs after the frame has been initiated.
    /// </summary>
    public event EventHandler<EventArgs>? FrameStarting;
    
    /// <summary>
    /// Occurs at the end of the frame.
    /// </summary>
    public event EventHandler<EventArgs>? FrameEnded;

    /// <summary>
    /// Occurs before the game state update begins.
    /// </summary>
    public event EventHandler<EventArgs>? UpdateStarting;

    /// <summary>
    /// Occurs after the game state update has completed.
    /// </summary>
    public event EventHandler<EventArgs>? UpdateEnded;
    
    /// <summary>
    /// Occurs before input handling begins.
    /// </summary>
    public event EventHandler<EventArgs>? InputStarting;

    /// <summary>
    /// Occurs after input handling ends.
    /// </summary>
    public event EventHandler<EventArgs>? InputEnded;
    
    /// <summary>
    /// Occurs before rendering begins.
    /// </summary>
    public event EventHandler<EventArgs>? DrawStarting;

    /// <summary>
    /// Occurs after rendering ends.
    /// </summary>
    public event EventHandler<EventArgs>? DrawEnded;

    /// <summary>
    /// Occurs before exiting the application, when the window requests to close.
    /// This event can be cancelled by setting the <see cref="CancelEventArgs.Cancel"/>
    /// property to true - the application will not exit.
    /// </summary>
    public event EventHandler<CancelEventArgs>? ExitRequested;
    
    /// <summary>
    /// Gets the number of states in the normal state stack.
    /// </summary>
    public int StateCount => _stateStack.Count;

    /// <summary>
    /// Enumerates each state in the regular state stack.
    /// </summary>
    public IEnumerable<IAppState> States
    {
	    // the item at the top of the stack (that is, the entry point) is the TOP of the
	    // game loop and not the bottom of it, therefore we opt to enumerate in stack order and not reverse order.
        get
        {
            foreach (StateWrapper stateWrapper in _stateStack)
                yield return stateWrapper.AppState;
        }
    }

    /// <summary>
    /// Gets the number of states in the developer state stack.
    /// </summary>
    public int DevStateCount => _devStateStack.Count;

    /// <summary>
    /// Enumerates each state in the developer state stack.
    /// </summary>
    public IEnumerable<IAppState> DevStates
    {
        get
        {
            foreach (StateWrapper stateWrapper in _devStateStack)
                yield return stateWrapper.AppState;
        }
    }

    /// <summary>
    /// Runs the application's main loop as an enumerator; the loop will end when there are no more states on the
    /// state stacks or exit is called.
    /// </summary>
    /// <param name="state">The state set as the initial state once the loop's synchronization context is installed,
    /// so awaits in its Pushed resume on the main thread; <see langword="null"/> keeps the states already pushed.</param>
    /// <returns>The enumerator.</returns>
    public IEnumerable<ApplicationMainIterationResult> GetRunIterator( IAppState? state = null )
    {
	    // The run needs a normal state; developer states alone never keep the loop running.
	    if( state == null && _stateStack is { Count: 0 } )
		    throw new InvalidOperationException( "No state was specified." );
	    MainThread = Thread.CurrentThread;

	    System.Threading.SynchronizationContext? previousSyncContext = System.Threading.SynchronizationContext.Current;
	    // Continuations awaited on the main thread are posted to this context and run at
	    // HandleQueue in each frame; the previous context is put back on exit.
	    System.Threading.SynchronizationContext.SetSynchronizationContext( SynchronizationContext );
	    if( state != null )
		    SetState( state );

	    _stateChanged   = true;
	    Paused  = false;
	    FrameCount = 0;

	    int    frameCount     = 0;
	    Time clockFrame    = Time.Zero;
	    Time clockTimeBase = Time.Zero;

	    while( !IsExiting && _stateStack.Count > 0 )
	    {
		    // Frame step uses its own InputManager, because App.Input is polled only inside
		    // DoInput, which does not run while waiting. Each wait yields with DontPresent so the
		    // host keeps the window alive without showing a new frame.
		    while( EnableFrameStepMode )
		    {
			    if( _frameStepInput == null )
				    _frameStepInput = App.Platform.CreateInputManager( App.Window );

			    _frameStepInput.Poll();

			    // Tilde alone runs one frame; Shift+Tilde leaves step mode. The true argument is
			    // passed to HotkeyPressed and not interpreted here.
			    if( _frameStepInput.Keyboard.HotkeyPressed( ViKey.TildeBacktick, true ) )
				    break;

			    if( _frameStepInput.Keyboard.HotkeyPressed( ViKey.Shift, ViKey.TildeBacktick, true ) )
			    {
				    EnableFrameStepMode = false;
				    break;
			    }

			    Thread.Sleep( 0 );
			    yield return new ApplicationMainIterationResult()
			    {
				    DontPresent = true,
			    };
		    }

		    _newFrameTasks.Value++;
		    FrameStarting?.Invoke( this, EventArgs.Empty );

		    // Applied once before the clocks advance and again after the sync queue, so state
		    // changes made by FrameStarting handlers or posted continuations take effect before
		    // input, update and draw.
		    UpdateStates();

            if (App.Clock != null)
            {
                App.Clock.AdvanceRealTime();
            }
            
            _fpsClock.AdvanceRealTime();

		    // this stuff is just for framerate calculation
		    Time time = _fpsClock.Time;
		    clockFrame += _fpsClock.DeltaTime;

		    ++frameCount;

		    // Recomputed about once a second: 61 frames over 1.02 s of summed delta gives an Fps
		    // of about 59.8. The counters reset only then, so Fps holds its last value in between.
		    if( time > clockTimeBase + Time.FromSeconds( 1.0 ) )
		    {
			    Fps    = frameCount / clockFrame;
			    clockFrame  = Time.Zero;
			    frameCount =  0;
			    clockTimeBase = time;
		    }

		    if( App.Audio != null )
		    {
			    App.Audio.HandleEvents();
		    }

		    SynchronizationContext.HandleQueue();

		    // handle state (this returns nothing as it's all been waiting for us to hit this point so things don't
		    // execute out of order or anything bizarre/undefined/environmental)
		    UpdateStates();

		    // The GC runs between state handling and the first phase, outside any draw or update.
		    if( _gcQueued )
		    {
			    GC.Collect();
			    _gcQueued = false;
		    }

		    switch( GameLoopOrder  )
		    {
			    case GameLoopOrder.InputUpdateDrawPresent:
				    DoInput();
				    DoUpdate();
				    DoDraw();
				    break;
			    case GameLoopOrder.UpdateInputDrawPresent:
				    DoUpdate();
				    DoInput();
				    DoDraw();
				    break;
			    case GameLoopOrder.InputDrawUpdatePresent:
				    DoInput();
				    DoDraw();
				    DoUpdate();
				    break;
			    case GameLoopOrder.UpdateDrawInputPresent:
				    DoUpdate();
				    DoDraw();
				    DoInput();
				    break;
			    case GameLoopOrder.DrawInputUpdatePresent:
				    DoDraw();
				    DoInput();
				    DoUpdate();
				    break;
			    case GameLoopOrder.DrawUpdateInputPresent:
				    DoDraw();
				    DoUpdate();
				    DoInput();
				    break;
			    default:
				    throw new ArgumentOutOfRangeException();
		    }

		    // The states' cursor is applied each frame; when none is returned DefaultCursor is used,
		    // and a null DefaultCursor clears the window cursor.
		    if( App.Window != null )
		    {
			    App.Window.Cursors.CurrentCursor = CallGetCursor() ?? DefaultCursor;
		    }

		    ++FrameCount;
		    FrameEnded?.Invoke( this, EventArgs.Empty );
            _endFrameTasks.Value++;

		    // One yield per finished frame. While paused the loop keeps yielding without running
		    // phases, so the host can still pump window messages and see a focus change.
		    yield return default;

	        while( Paused && !IsExiting && _stateStack.Count > 0 )
	        {
		        yield return default;
	        }
	    }

	    if( _stateStack.Count == 0 )
		    Logger.Log( "Exiting due to no states on state stack." );

	    // Clearing both stacks and flushing once more gives every state its Popped and
	    // PoppedDelayed events, and lets limbo and pending tasks complete before the sync context
	    // is restored.
	    ClearStates();
	    ClearDevStates();
	    UpdateStates();
	    SynchronizationContext.HandleQueue();

	    System.Threading.SynchronizationContext.SetSynchronizationContext( previousSyncContext );
	    MainThread = null;
    }

    /// <summary>
    /// Clears the state stack, then sets the specified state as the initial state and executes it.
    /// This method returns immediately.
    /// </summary>
    /// <param name="state">The new state.</param>
    /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
    public Task SetState(IAppState state)
    {
	    if (state is null)
		    throw new ArgumentNullException(nameof(state));

        // Every existing state is popped before the push, so their Popped events run before the
        // new state's Pushed.
        ClearStates();
        return PushState(state, PopTaskMode.Immediate);
    }

    /// <summary>
    /// Pops the topmost state in the normal stack and pushes the state specified in its place.
    /// </summary>
    /// <param name="state">The state to push. Cannot be <see langword="null"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
    public Task SwitchState(IAppState state)
    {
	    if (state is null)
		    throw new ArgumentNullException(nameof(state));

        // An empty stack is allowed here, so this works as SetState when nothing has been pushed
        // yet.
        if (StateCount > 0)
            PopState();

        return PushState(state, PopTaskMode.Immediate);
    }

    /// <summary>
    /// Pushes the specified state onto the normal state stack.
    /// </summary>
    /// <param name="state">The state.</param>
    /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
    public Task PushState(IAppState state, PopTaskMode popTaskMode = PopTaskMode.Immediate)
    {
	    if (state is null)
		    throw new ArgumentNullException(nameof(state));

        // The returned task completes according to popTaskMode: at the pop (Immediate), at the
        // next state flush (EndOfFrame, or any non-limbo state), or when the state leaves limbo
        // (AfterLimbo).
        StateWrapper wrapper = new StateWrapper(state, popTaskMode);
        _stateStack.Push(wrapper);
        _stateChanged = true;

        state.Pushed();

        return wrapper.CompletionSource.Task;
    }

    /// <summary>
    /// Pops the topmost state of the normal state stack.
    /// </summary>
    /// <returns>The popped state.</returns>
    /// <exception cref="InvalidOperationException">The normal state stack is empty.</exception>
    public IAppState PopState()
    {
        // Stack.Pop throws InvalidOperationException when the stack is empty. The Delayed events
        // wait for the next UpdateStates.
        StateWrapper wrapper = _stateStack.Pop();
        _stateChanged = true;

        wrapper.AppState.Popped();

        if (wrapper.PopTaskMode == PopTaskMode.Immediate)
            wrapper.CompletionSource.SetResult();

        return wrapper.AppState;
    }

    /// <summary>
    /// Pops the specified state from the normal state stack.
    /// </summary>
    /// <param name="topState">The state that should match the topmost state in the stack. If it does not match then an <see cref="InvalidOperationException"/> is thrown.</param>
    /// <exception cref="ArgumentNullException"><paramref name="topState"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">State at the top of the normal state stack is not <paramref name="topState"/>, or the normal stack is empty.</exception>
    public void PopState(IAppState topState) {
	    if (topState is null)
		    throw new ArgumentNullException(nameof(topState));

	    if ( topState != PeekState())
		    throw new InvalidOperationException( $"The specified state ({topState}) to pop is not the topmost state (which is {PeekState()})." );

        PopState();
    }

    /// <summary>
    /// Pops states from the normal state stack until the specified state has been popped. If <paramref name="including"/> is false, the target state will not be
    /// popped.
    /// </summary>
    /// <param name="state">The target state.</param>
    /// <param name="including">False to leave the target state after popping all those above it</param>
    /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
    public void PopStatesUntil(IAppState state, bool including)
    {
        if (state is null)
            throw new ArgumentNullException(nameof(state));

        if (including)
        {
            // If the state is not in the stack, this pops everything and then throws once the
            // stack is empty.
            while (PopState() != state)
            { }
            return;
        }

        // Throws the same way when the state is missing; a state already on top pops nothing.
        while (PeekState() != state)
            PopState();        
    }

    /// <summary>
    /// Pops the specified state from the normal state stack if it's at the top of the stack.
    /// </summary>
    /// <param name="topState">The state that should match the topmost state in the stack.</param>
    /// <returns><c>true</c> if the topmost state in the normal stack was <paramref name="topState"/> and it was popped, otherwise <c>false</c>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="topState"/> is <see langword="null"/>.</exception>
    public bool TryPopState(IAppState topState)
    {
        if (topState is null)
            throw new ArgumentNullException(nameof(topState));
    
        // The count check keeps PeekState from throwing, so an empty stack just returns false.
        if (StateCount > 0 && PeekState() == topState)
        {
            PopState(topState);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Retrieves the state state at the top of the normal state stack without popping it. If the stack is empty, an <see cref="InvalidOperationException"/> is thrown.
    /// </summary>
    /// <returns>The topmost state if the normal state stack, or an exception.</returns>
    public IAppState PeekState()
    {
        return _stateStack.Peek().AppState;
    }

    /// <summary>
    /// Pops all states on the normal state stack.
    /// </summary>
    public void ClearStates()
    {
        while (StateCount > 0)
            PopState();
    }

    /// <summary>
    /// Determines whether the normal state stack contains the specified state.
    /// </summary>
    /// <param name="state">The state to test for.</param>
    /// <returns>Whether any state in the normal state stack is the state specified.</returns>
    public bool ContainsState(IAppState state)
    {
        return _stateStack.Any(sw => sw.AppState == state);
    }
    
    /// <summary>
    /// Clears the developer state stack, then sets the specified state as the initial state and executes it.
    /// This method returns immediately.
    /// </summary>
    /// <param name="state">The new state.</param>
    /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
    public Task SetDevState(IAppState state)
    {
	    if (state is null)
		    throw new ArgumentNullException(nameof(state));

        ClearDevStates();
        return PushDevState(state, PopTaskMode.Immediate);
    }

    /// <summary>
    /// Pops the topmost state in the developer stack and pushes the state specified in its place.
    /// </summary>
    /// <param name="state">The state to push. Cannot be <see langword="null"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
    public Task SwitchDevState(IAppState state)
    {
	    if (state is null)
		    throw new ArgumentNullException(nameof(state));

        if (DevStateCount > 0)
            PopDevState();

        return PushDevState(state, PopTaskMode.Immediate);
    }

    /// <summary>
    /// Pushes the specified state onto the developer state stack.
    /// </summary>
    /// <param name="state">The state.</param>
    /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
    public Task PushDevState(IAppState state, PopTaskMode popTaskMode = PopTaskMode.Immediate)
    {
	    if (state is null)
		    throw new ArgumentNullException(nameof(state));

	    StateWrapper wrapper = new StateWrapper(state, popTaskMode);
        _devStateStack.Push(wrapper);
	    _stateChanged = true;

        state.Pushed();

        return wrapper.CompletionSource.Task;
    }

    /// <summary>
    /// Pops the topmost state of the developer state stack.
    /// </summary>
    /// <returns>The popped state.</returns>
    /// <exception cref="InvalidOperationException">The developer state stack is empty.</exception>
    public IAppState PopDevState()
    {
	    StateWrapper wrapper = _devStateStack.Pop();
	    _stateChanged = true;

        wrapper.AppState.Popped();

        if (wrapper.PopTaskMode == PopTaskMode.Immediate)
            wrapper.CompletionSource.SetResult();

        return wrapper.AppState;
    }

    /// <summary>
    /// Pops the specified state from the devleoper state stack.
    /// </summary>
    /// <param name="topState">The state that should match the topmost state in the stack. If it does not match then an <see cref="InvalidOperationException"/> is thrown.</param>
    /// <exception cref="ArgumentNullException"><paramref name="topState"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">State at the top of the developer state stack is not <paramref name="topState"/>, or the normal stack is empty.</exception>
    public void PopDevState(IAppState topState)
    {
	    if (topState is null)
		    throw new ArgumentNullException(nameof(topState));

        if (topState != PeekDevState())
            throw new InvalidOperationException("The specified state to pop is not the topmost developer state.");

        PopDevState();
    }

    /// <summary>
    /// Pops states from the developer state stack until the specified state has been popped. If <paramref name="including"/> is false, the target state will not be
    /// popped.
    /// </summary>
    /// <param name="state">The target state.</param>
    /// <param name="including">False to leave the target state after popping all those above it</param>
    /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
    public void PopDevStatesUntil(IAppState state, bool including)
    {
	    if (state is null)
		    throw new ArgumentNullException(nameof(state));

	    if (including)
        {
            while (PopDevState() != state)
            { }
            return;
        }

        while (PeekDevState() != state)
            PopDevState();        
    }

    /// <summary>
    /// Pops the specified state from the developer state stack if it's at the top of the stack.
    /// </summary>
    /// <param name="topState">The state that should match the topmost state in the stack.</param>
    /// <returns><c>true</c> if the topmost state in the developer stack was <paramref name="topState"/> and it was popped, otherwise <c>false</c>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="topState"/> is <see langword="null"/>.</exception>
    public bool TryPopDevState(IAppState topState)
    {
	    if (topState is null)
		    throw new ArgumentNullException(nameof(topState));
    
        if (DevStateCount > 0 && PeekDevState() == topState)
        {
            PopDevState(topState);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Retrieves the state state at the top of the developer state stack without popping it. If the stack is empty, an <see cref="InvalidOperationException"/> is thrown.
    /// </summary>
    /// <returns>The topmost state if the developer state stack, or an exception.</returns>
    public IAppState PeekDevState()
    {
        return _devStateStack.Peek().AppState;
    }

    /// <summary>
    /// Pops all states on the developer state stack.
    /// </summary>
    public void ClearDevStates()
    {
        while (DevStateCount > 0)
            PopDevState();
    }

    /// <summary>
    /// Determines whether the developer state stack contains the specified state.
    /// </summary>
    /// <param name="state">The state to test for.</param>
    /// <returns>Whether any state in the developer state stack is the state specified.</returns>
    public bool ContainsDevState(IAppState state)
    {
        return _devStateStack.Any(sw => sw.AppState == state);
    }

    /// <summary>
    /// Immediately quits the application's main loop. When exiting, all states in the normal state stack and the developer
    /// state stack are popped.
    /// </summary>
    public void Exit()
    {
	    IsExiting = true;
	    Paused    = false;
	    Logger.Log( "Director received exit call." );
    }

    /// <summary>
    /// Executes the specified action immediately if the caller is the main thread, otherwise the action is posted to the main thread.
    /// </summary>
    /// <param name="action">The action to execute</param>
    /// <exception cref="ArgumentNullException"><paramref name="action"/> is <see langword="null"/>.</exception>
    public void ExecuteOnMainThread(Action action)
    {
	    if ( action is null )
            throw new ArgumentNullException(nameof(action));

        // On the main thread the action runs at once; from any other thread it waits for the next
        // HandleQueue, which runs once per frame. It never runs while the loop is not running.
        if ( Thread.CurrentThread == MainThread )
            action();
        else
            SynchronizationContext.Post(action);
    }

    /// <summary>
    /// Queues a garbage collection to occur before the next frame.
    /// </summary>
    public void QueueGC()
    {
	    _gcQueued = true;
    }

    /// <summary>
    /// Gets a task that finishes when the director performs the given number of input updates, starting
    /// after the next input iteration.
    /// </summary>
    /// <param name="count">Number of input iterations to wait on.</param>
    /// <returns>The task.</returns>
    public Task UntilInput(int count = 1) => _inputTasks.UntilDelta(count);

    /// <summary>
    /// Gets a task that finishes when the director performs the given number of input updates, starting
    /// after the next post-input step.
    /// </summary>
    /// <param name="count">Number of post-input steps to wait on.</param>
    /// <returns>The task.</returns>
    public Task UntilAfterInput(int count = 1) => _afterInputTasks.UntilDelta(count);

    /// <summary>
    /// Gets a task that finishes when the director performs the given number of draws, starting
    /// after the next draw.
    /// </summary>
    /// <param name="count">Number of draw steps to wait on.</param>
    /// <returns>The task.</returns>
    public Task UntilDraw(int count = 1) => _drawTasks.UntilDelta(count);

    /// <summary>
    /// Gets a task that finishes when the director performs the given number of draws, starting
    /// after the next post-draw step..
    /// </summary>
    /// <param name="count">Number of post-draw steps to wait on.</param>
    /// <returns>The task.</returns>
    public Task UntilAfterDraw(int count = 1) => _afterDrawTasks.UntilDelta(count);

    /// <summary>
    /// Gets a task that finishes when the director performs the given number of update steps, starting
    /// after the next update step.
    /// </summary>
    /// <param name="count">Number of update steps to wait on.</param>
    /// <returns>The task.</returns>
    public Task UntilUpdate(int count = 1) => _updateTasks.UntilDelta(count);

    /// <summary>
    /// Gets a task that finishes when the director performs the given number of post-update steps, starting
    /// after the next post-update step.
    /// </summary>
    /// <param name="count">Number of post-update steps to wait on.</param>
    /// <returns>The task.</returns>
    public Task UntilAfterUpdate(int count = 1) => _afterUpdateTasks.UntilDelta(count);

    /// <summary>
    /// Gets a task that finishes when the director performs the given number of new-frame events, starting
    /// with the next frame.  Note that since new frames are triggered after presenting a frame, you should not need
    /// to run more than one of these, as it will always provide you with one non-dormant frame to work with.  Just
    /// note that pausing the application relies on triggering one of these anyways even though no updates or rendering
    /// occur, so even in those cases one await of this will pause up to two times (startup -> pause, startup -> un-pause).
    /// </summary>
    /// <param name="count">Number of new-frame events to wait for.</param>
    /// <returns>The task.</returns>
    public Task UntilNewFrame(int count = 1) => _newFrameTasks.UntilDelta(count);

    /// <summary>
    /// Gets a task that finishes when the director performs the given number of end-of-frame events, starting
    /// with the next end of frame (meaning this frame's rendering has) occurred.  Note that since new frames are
    /// triggered after presenting a frame, you should not need to run more than one of these, as it will always
    /// provide you with one non-dormant frame to work with.  Just note that pausing the application relies on
    /// triggering one of these anyways even though no updates or rendering occur, so even in those cases one await
    /// of this will pause up to two times (startup -> pause, startup -> un-pause).
    /// </summary>
    /// <param name="count">Number of end-of-frame events to wait for.</param>
    /// <returns>The task.</returns>
    public Task UntilEndOfFrame(int count = 1) => _endFrameTasks.UntilDelta(count);

	/// <summary>
	/// Applies queued stack changes in one pass, so Pushed/Popped run at the call and the Delayed
	/// callbacks run only here, at fixed points in the frame. Limbo is pruned first, on every call,
	/// even when no stack changed.
	/// </summary>
	private void UpdateStates()
	{
		// remove finished states from limbo (but not before setting limbo task complete here)
		_limboStates.RemoveAll( sw => {
			// A limbo state leaves once it stops asking to stay. An AfterLimbo task completes only
			// now; Immediate and EndOfFrame tasks were completed earlier, so each task completes
			// exactly once.
			if( !sw.AppState.KeepInLimbo ) {
				if( sw.PopTaskMode == PopTaskMode.AfterLimbo )
					sw.CompletionSource.SetResult();
				return true;
			}
			return false;
		} );
		
		// Everything below depends on a push or pop since the last call; without one, the
		// active-state events would fire again for a top state that did not change.
		if (!_stateChanged)
            return;
        
        var activeAddingStates = new List<StateWrapper>();
        var activeRemovingStates = new List<StateWrapper>();

        // Reverse() turns the stack's top-first enumeration into bottom-first, so PushedDelayed
        // fires from the lowest new state upward, normal states before developer states.
        foreach (StateWrapper sw in _stateStack.Where(sw2 => !_curStateStack.Contains(sw2)).Reverse())
            activeAddingStates.Add(sw);

        foreach (StateWrapper sw in _devStateStack.Where(sw2 => !_curStateStack.Contains(sw2)).Reverse())
            activeAddingStates.Add(sw);

        // handle activated states
        IAppState? curTopState    = _stateStack.Count > 0    ? _stateStack.Peek().AppState    : null;
        IAppState? curTopDevState = _devStateStack.Count > 0 ? _devStateStack.Peek().AppState : null;

        // A state counts as removed only if it is in neither stack, so moving a wrapper between
        // stacks does not raise PoppedDelayed.
        foreach (StateWrapper sw in _curStateStack.Where(sw2 => _stateStack.All(sw3 => sw3 != sw2) && _devStateStack.All(sw3 => sw3 != sw2)))
            activeRemovingStates.Add(sw);

        // Developer states are pushed first and normal states after, so in the combined stack
        // every normal state sits above every developer state.
        var newStateStack = new Stack<StateWrapper>(_stateStack.Count + _devStateStack.Count);

        foreach (StateWrapper state in _devStateStack)
            newStateStack.Push(state);

        foreach (StateWrapper state in _stateStack)
            newStateStack.Push(state);

        // Building a Stack from a Stack enumerates top-first and pushes in that order, which
        // reverses it: the developer stack's top ends up on top of _curStateStack, with the normal
        // stack's bottom at the very bottom. Input, update and draw start from that top.
        _curStateStack = new Stack<StateWrapper>(newStateStack);

        _stateChanged = false;

        // trigger active-state events
        if (curTopState != _oldTopState)
            _oldTopState?.DeactivatedDelayed();

        if (curTopDevState != _oldTopDevState)
            _oldTopDevState?.DeactivatedDelayed();

        // trigger removed/pushed events
        foreach (StateWrapper sw in activeRemovingStates)
        {
            sw.AppState.PoppedDelayed();

            // Insert at 0 keeps the newest limbo state at the front; the Call* chains start at the
            // last entry, so the oldest limbo state is visited first.
            if (sw.AppState.KeepInLimbo) {
	            _limboStates.Insert( 0, sw );
	            // EndOfFrame tasks complete at this flush, even if the state stays in limbo;
	            // AfterLimbo tasks wait for the prune above.
	            if( sw.PopTaskMode == PopTaskMode.EndOfFrame)
		            sw.CompletionSource.SetResult();
            } else if (sw.PopTaskMode != PopTaskMode.Immediate)
                sw.CompletionSource.SetResult();
        }

        foreach (StateWrapper sw in activeAddingStates) 
            sw.AppState.PushedDelayed();
		
        // trigger active-state events
        if (curTopDevState != _oldTopDevState && curTopDevState != null)
            curTopDevState.ActivatedDelayed();

        if (curTopState != _oldTopState && curTopState != null)
            curTopState.ActivatedDelayed();

        _oldTopState    = curTopState;
        _oldTopDevState = curTopDevState;
	}

    private void DoInput()
	{
		if( App.Input != null )
		{
			App.Input.Poll();
		}
		
		_inputTasks.Value++;
		InputStarting?.Invoke( this, EventArgs.Empty );
			CallInput();
		InputEnded?.Invoke( this, EventArgs.Empty );
		_afterInputTasks.Value++;

		UpdateStates();
	}
    
    /// <summary>
    /// Update goes down the chain first. After that, AlwaysUpdate states the chain did not reach
    /// get an Update with a no-op "next", so they still tick when a state above does not pass
    /// control on.
    /// </summary>
    private void DoUpdate()
	{
		_updateTasks.Value++;
		UpdateStarting?.Invoke( this, EventArgs.Empty );
	        CallUpdate();

		// also update limbo states that requested always update, but which were not updated by virtue of 
		// being in _curStateStack
		for( int i = _limboStates.Count - 1; i >= 0; --i )
		{
			StateWrapper sw = _limboStates[i];
			if( sw.Updated ) {
				sw.Updated = false;
				continue;
			}
			
            if (sw.AppState.AlwaysUpdate)
                sw.AppState.Update( () => {} );
		}
		
        foreach ( var sw in _curStateStack )
        {
	        if( sw.Updated ) {
		        sw.Updated = false;
		        continue;
	        }
			
            if (sw.AppState.AlwaysUpdate)
                sw.AppState.Update( () => {} );
        }
        
        UpdateEnded?.Invoke( this, EventArgs.Empty );
        _afterUpdateTasks.Value++;

        UpdateStates();
	}

    /// <summary>
    /// When graphics are missing or cannot render, the draw events, draw tasks and debug text are
    /// all skipped for this frame. Pending state changes are still applied so they do not pile up.
    /// </summary>
    private void DoDraw()
	{
		GraphicsManager graph = App.Graphics;
		bool canDraw = graph != null && graph.CanRender;
		
		if( !canDraw )
		{
		    UpdateStates();
            return;
		}
		
		// The shader constants are set before DrawStarting so handlers and states see this frame's
		// time and screen size.
		using( App.Graphics.BeginDraw() )
		{
			if( App.Clock != null )
			{
				App.Graphics.SetFloat( BuiltinShaderConstantIDs.Time, (float)( App.Clock.Time ) );
			}
            App.Graphics.SetVector2( BuiltinShaderConstantIDs.ScreenSize, (Vector2)App.Window.Size );
			
			_drawTasks.Value++;
			
			DrawStarting?.Invoke( this, EventArgs.Empty );
		     	CallDraw();
		    DrawEnded?.Invoke( this, EventArgs.Empty );
		    _afterDrawTasks.Value++;

		    DrawDebugText();
		}

		UpdateStates();
	}

	/// <summary>
	/// Runs the chain of responsibility for one input pass. _callInput is passed to the state as
	/// "next", so a state calls it to hand input to the state below. Limbo states come first, each
	/// removed while it runs so the nested call moves on to the next one.
	/// </summary>
	private void CallInput()
	{
		if( _limboStates.Count > 0 )
		{
			int index = _limboStates.Count - 1;
			StateWrapper sw = _limboStates[index];
			_limboStates.RemoveAt( index );
			sw.AppState.Input( _callInput );
			// Add puts it back at the end, where it started, so after the nested calls unwind the
			// list order is unchanged.
			_limboStates.Add( sw );
			return;
		}
		
		// Reached only once all limbo entries are taken off; popping the top hands "next" to the
		// state below it, so a state that never calls "next" blocks every state under it.
		if( _curStateStack.Count > 0 )
		{
			StateWrapper sw = _curStateStack.Pop();
			sw.AppState.Input( _callInput );
			_curStateStack.Push( sw );
		}
	}

    private void CallDraw()
    {
	    if( _limboStates.Count > 0 )
	    {
		    int index = _limboStates.Count - 1;
		    StateWrapper sw = _limboStates[index];
		    _limboStates.RemoveAt( index );
		    sw.AppState.Draw( _callDraw );
		    _limboStates.Add( sw );
		    return;
	    }
		
        if (_curStateStack.Count > 0)
        {
            StateWrapper sw = _curStateStack.Pop();
            sw.AppState.Draw(_callDraw);
            _curStateStack.Push(sw);
        }
    }
	
    /// <summary>
    /// Same chain as CallInput. Updated is set so DoUpdate does not run the same state's Update a
    /// second time this frame.
    /// </summary>
    private void CallUpdate() {
	    if( _limboStates.Count > 0 ) {
		    int            index = _limboStates.Count - 1;
		    StateWrapper sw = _limboStates[index];
		    _limboStates.RemoveAt( index );
		    sw.AppState.Update( _callUpdate );
		    sw.Updated = true;
		    _limboStates.Add( sw );
		    return;
	    }
		
        if (_curStateStack.Count > 0) {
            StateWrapper sw = _curStateStack.Pop();
            sw.AppState.Update( _callUpdate );
            sw.Updated = true;
            _curStateStack.Push(sw);
        }
    }

    /// <summary>
    /// Returns the first state's text. Any combining with lower states happens inside the state
    /// through the callback; null means no state is left.
    /// </summary>
    private string? CallGetDebugText() {
	    if( _limboStates.Count > 0 ) {
		    int            index = _limboStates.Count - 1;
		    StateWrapper sw = _limboStates[index];
		    _limboStates.RemoveAt( index );
		    string result = sw.AppState.GetDebugText( CallGetDebugText );
		    _limboStates.Add( sw );
		    return result;
	    }
		
        if (_curStateStack.Count > 0) {
            StateWrapper sw = _curStateStack.Pop();
            string result = sw.AppState.GetDebugText(CallGetDebugText);
            _curStateStack.Push(sw);
            return result;
        }

        return null;
    }

    /// <summary>
    /// A null result makes the loop fall back to DefaultCursor.
    /// </summary>
    private Cursor? CallGetCursor() {
	    if( _limboStates.Count > 0 ) {
		    int            index = _limboStates.Count - 1;
		    StateWrapper sw = _limboStates[index];
		    _limboStates.RemoveAt( index );
		    Cursor result = sw.AppState.GetCursor( CallGetCursor );
		    _limboStates.Add( sw );
		    return result;
	    }
		
        if (_curStateStack.Count > 0) {
            StateWrapper sw = _curStateStack.Pop();
            Cursor result = sw.AppState.GetCursor(CallGetCursor);
            _curStateStack.Push(sw);
            return result;
        }

        return null;
    }

    private void OnRequestExit( object? sender, CancelEventArgs e )
    {
	    // The window close is always cancelled here; closing only happens through Exit(), so the
	    // loop can run its shutdown (clear both stacks, flush state events and the sync queue)
	    // before the iterator ends.
	    e.Cancel = true;

	    // A second close request while already exiting, or with no states left, is ignored, so
	    // ExitRequested is raised only while the loop still has work to stop.
	    if( !IsExiting && _stateStack.Count > 0 )
	    {
		    // A fresh args object is used so a handler's Cancel choice decides only whether Exit()
		    // is called, never the window's own close flag.
		    CancelEventArgs args = new CancelEventArgs( false );
		    ExitRequested?.Invoke( this, args );

		    if( !args.Cancel )
			    Exit();
	    }
    }

    private void OnExit( object? sender, EventArgs e )
    {
	    Exit();
    }

    private void OnWindowLostFocus( object? sender, EventArgs e )
    {
	    // Only pauses; AutoPause turned off afterwards leaves Paused as it was until Exit.
	    if( AutoPause )
		    Paused = true;
    }

    private void OnWindowGainedFocus( object? sender, EventArgs e )
    {
	    if( AutoPause )
		    Paused = false;
    }

    /// <summary>
    /// Gets the number of frames counted since program start.
    /// </summary>
    public long FrameCount { get; private set; }

    /// <summary>
    /// Gets the frames per second.
    /// </summary>
    public float Fps { get; private set; }

    /// <summary>
    /// Gets a value indicating if the director is currently in the process of exiting.
    /// </summary>
    public bool IsExiting { get; private set; }

    /// <summary>
    /// Gets or sets the debug mode flags.
    /// </summary>
    /// <exception cref="InvalidEnumArgumentException"><paramref name="value"/> is not a valid value from the <see cref="DebugMode"/> enumeration.</exception>
    public DebugMode DebugMode
    {
        get => p_debugMode;
        set
        {
	        // Enum.IsDefined rejects combined flag values that are not declared members, so
	        // combined DebugMode flags are refused unless the enum declares that combination.
	        if ( !Enum.IsDefined( value ) )
		        throw new InvalidEnumArgumentException( nameof(value), (int)value, typeof( DebugMode )  );
            p_debugMode = value;
        }
    }

    /// <summary>
    /// Gets or sets the direction of the game loop.
    /// </summary>
    /// <exception cref="InvalidEnumArgumentException"><paramref name="value"/> is not a valid value from the <see cref="GameLoopOrder"/> enumeration.</exception>
    public GameLoopOrder GameLoopOrder
    {
        get => p_gameLoopOrder;
        set
        {
	        if ( !Enum.IsDefined( value ) )
		        throw new InvalidEnumArgumentException( nameof(value), (int)value, typeof( GameLoopOrder )  );
            p_gameLoopOrder = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating if the director should automatically
    /// set the <see cref="Paused"/> property to false when the window gains focus, and
    /// true when it loses focus.
    /// </summary>
    public bool AutoPause { get; set; }

    /// <summary>
    /// Gets a value indicating whether the application is paused.  Set
    /// via <see cref="AutoPause"/>.
    /// </summary>
    public bool Paused { get; private set; }

    /// <summary>
    /// When the director is not drawing a custom cursor, this cursor, or if null then
    /// no cursor, is drawn.
    /// </summary>
    public Cursor? DefaultCursor { get; set; }

    /// <summary>
    /// Gets a reference to the main thread.
    /// </summary>
    public Thread? MainThread { get; private set; }
    
    /// <summary>
    /// The rect of the debug text as of the end of the last frame.
    /// </summary>
    /// <remark>
    /// Notice that this is one at a time, and as such if you added an additional row in your debug text between frames, this rect would not
    /// reflect that addition unless <see cref="EnableFrameStepMode"/> was enabled and you hit the <see cref="ViKey.TildeBacktick"/> key at a time where your debugging text was fully drawn.  This is
    /// used for debugging purposes when in frame by frame mode.
    /// </remark>
    public Rect? DebugTextRect { get; private set; }
    
    /// <summary>
    /// When set to true, the run loop will wait until hitting the <see cref="ViKey.TildeBacktick"/> key,
    /// at which point it will run one iteration and then stop again, allowing you to move the game forward one frame at a time.
    /// Pressing Shift together with that key turns this mode off.
    /// </summary>
    public bool EnableFrameStepMode { get; set; }
}
