/*
 * Tests the Director, which runs the application loop over a stack of AppStates. Probe records
 * each lifecycle hook, and its updates when asked, in a shared log, so tests can compare hook
 * order as one string. Each test builds a fresh Director, installs it as App's director, and
 * drives frames. It does so either by draining GetRunIterator or by stepping its enumerator with
 * one MoveNext per frame. Tests that swap App's window or platform put the previous one back in
 * finally, so later tests see the shared setup.
 */
using System.ComponentModel;
using Ixmeno.Application;
using Ixmeno.Diagnostics;
using Ixmeno.Input;
using Ixmeno.Windows;
using Xunit;

namespace Ixmeno.Tests.AppArea;

/// <summary>
/// A state that logs its lifecycle hooks (and its updates when asked) and runs a callback in Update.
/// </summary>
public class Probe(string name, List<string> log) : AppState
{
	/// <summary>
	/// Limbo and Always feed KeepInLimbo and AlwaysUpdate. PassOn false stops Update from calling
	/// the next state down the chain.
	/// </summary>
	public bool Limbo, Always, PassOn = true, LogUpdates;
	public Action? OnUpdate;
	public string? DebugText;
	public string Name => name;

	protected override void Pushed() => log.Add(name + ".Pushed");
	protected override void Popped() => log.Add(name + ".Popped");
	protected override void PushedDelayed() => log.Add(name + ".PushedDelayed");
	protected override void PoppedDelayed() => log.Add(name + ".PoppedDelayed");
	protected override void ActivatedDelayed() => log.Add(name + ".Activated");
	protected override void DeactivatedDelayed() => log.Add(name + ".Deactivated");
	protected override bool KeepInLimbo() => Limbo;
	protected override bool AlwaysUpdate() => Always;
	protected override string? GetDebugText(Func<string?> getParentDebugText) => DebugText;

	protected override void Update(Action updateParent)
	{
		if (LogUpdates)
			log.Add(name + ".U");
		OnUpdate?.Invoke();
		if (PassOn)
			updateParent();
	}
}

/// <summary>
/// Tests in one xUnit collection never run in parallel. This matters because every test replaces
/// App's global director.
/// </summary>
[Collection("App")]
public class DirectorTests
{
	private static Director NewDirector()
	{
		var director = new Director();
		App.Setters.Director = director;
		return director;
	}

	/// <summary>
	/// Checks after each frame ends, so frames = 3 lets exactly three frames complete before Exit.
	/// </summary>
	private static void ExitAt(Director director, int frames)
		=> director.FrameEnded += (_, _) => { if (director.FrameCount >= frames) director.Exit(); };

	[Fact]
	public void LoopYieldsOneResultAFrameAndEndsOnExitOrAnEmptyStack()
	{
		var exiting = NewDirector();
		ExitAt(exiting, 3);
		// A bare AppState never pops itself, so only Exit ends this run.
		Assert.Equal(3, exiting.GetRunIterator(new AppState()).Count());

		var emptying = NewDirector();
		var state = new Probe("s", []);
		state.OnUpdate = () => { if (emptying.FrameCount == 1) emptying.PopState(); };
		// Popping the only state during frame 1 ends the loop after that frame, giving two
		// results.
		Assert.Equal(2, emptying.GetRunIterator(state).Count());

		// The iterator is lazy, so starting it without a state throws on the first MoveNext rather
		// than on GetRunIterator.
		Assert.Throws<InvalidOperationException>(() => NewDirector().GetRunIterator().GetEnumerator().MoveNext());
	}

	[Fact]
	public void StackHooksRunInOrderAndTasksCompleteByPopTaskMode()
	{
		var director = NewDirector();
		var log = new List<string>();
		var a = new Probe("a", log);
		var b = new Probe("b", log);
		var c = new Probe("c", log);
		var limbo = new Probe("l", log) { Limbo = true, LogUpdates = true };
		string Take()
		{
			string s = string.Join(" ", log);
			log.Clear();
			return s;
		}

		// Pushed runs at the call itself, as the next test's log shows. The delayed hooks and
		// activation run inside the first frame.
		Task aTask = director.SetState(a);
		using var frames = director.GetRunIterator().GetEnumerator();
		frames.MoveNext();
		Assert.Equal("a.Pushed a.PushedDelayed a.Activated", Take());

		Task bTask = director.PushState(b, PopTaskMode.EndOfFrame);
		frames.MoveNext();
		Assert.Equal("b.Pushed a.Deactivated b.PushedDelayed b.Activated", Take());

		// With EndOfFrame, the pop's task stays pending until the frame that processes the pop has
		// ended.
		director.PopState();
		Assert.False(bTask.IsCompleted);
		frames.MoveNext();
		Assert.True(bTask.IsCompleted);
		Assert.Equal("b.Popped b.Deactivated b.PoppedDelayed a.Activated", Take());

		director.SwitchState(c);
		// SwitchState completes the replaced state's task at once, before any frame runs.
		Assert.True(aTask.IsCompleted);
		Task limboTask = director.PushState(limbo, PopTaskMode.AfterLimbo);
		frames.MoveNext();
		// The switch and the push are handled in the same frame. All immediate hooks run first,
		// then the delayed ones in the same order.
		Assert.Equal("a.Popped c.Pushed l.Pushed a.Deactivated a.PoppedDelayed c.PushedDelayed l.PushedDelayed l.Activated l.U", Take());

		director.PopState();
		frames.MoveNext();
		frames.MoveNext();
		Assert.False(limboTask.IsCompleted);
		// After its pop, the limbo state still updates each frame (two l.U) while KeepInLimbo
		// returns true, and its AfterLimbo task stays pending.
		Assert.Equal("l.Popped l.Deactivated l.PoppedDelayed c.Activated l.U l.U", Take());

		limbo.Limbo = false;
		frames.MoveNext();
		Assert.True(limboTask.IsCompleted);
		// Once KeepInLimbo turns false, the task completes and the state stops updating.
		Assert.Equal("", Take());

		director.Exit();
		// Exit pops the remaining state and ends the iterator.
		Assert.False(frames.MoveNext());
		Assert.Equal("c.Popped c.Deactivated c.PoppedDelayed", Take());
	}

	[Fact]
	public void PopHelpersCheckTheTopAndStopAtTheTarget()
	{
		var director = NewDirector();
		var log = new List<string>();
		var a = new Probe("a", log);
		var b = new Probe("b", log);
		director.SetState(a);
		director.PushState(b);

		// PopState with a target throws if that state is not on top. TryPopState reports the same
		// case as false.
		Assert.Throws<InvalidOperationException>(() => director.PopState(a));
		Assert.False(director.TryPopState(a));
		Assert.True(director.TryPopState(b));
		director.PushState(b);
		director.PopStatesUntil(a, including: false);
		Assert.Same(a, director.PeekState());
		director.PushState(b);
		director.PopStatesUntil(a, including: true);
		Assert.False(director.TryPopState(a));
		Assert.False(director.ContainsState(a));
		// No frame ran, so only the immediate Pushed and Popped hooks appear. PopStatesUntil with
		// including: true also pops a itself.
		Assert.Equal("a.Pushed b.Pushed b.Popped b.Pushed b.Popped b.Pushed b.Popped a.Popped", string.Join(" ", log));
	}

	[Theory]
	[InlineData(GameLoopOrder.InputUpdateDrawPresent, "IUD")]
	[InlineData(GameLoopOrder.UpdateInputDrawPresent, "UID")]
	[InlineData(GameLoopOrder.InputDrawUpdatePresent, "IDU")]
	[InlineData(GameLoopOrder.UpdateDrawInputPresent, "UDI")]
	[InlineData(GameLoopOrder.DrawInputUpdatePresent, "DIU")]
	[InlineData(GameLoopOrder.DrawUpdateInputPresent, "DUI")]
	public void PhasesRunInTheGameLoopOrder(GameLoopOrder order, string expected)
	{
		var director = NewDirector();
		director.GameLoopOrder = order;
		string phases = "";
		director.InputStarting += (_, _) => phases += "I";
		director.UpdateStarting += (_, _) => phases += "U";
		director.DrawStarting += (_, _) => phases += "D";
		// One frame runs, so each phase handler fires once and the string records their order.
		ExitAt(director, 1);
		director.GetRunIterator(new AppState()).Count();
		Assert.Equal(expected, phases);
	}

	[Fact]
	public void UpdateGoesDownTheChainAndReachesAlwaysUpdateStatesBelowABlock()
	{
		var director = NewDirector();
		var log = new List<string>();
		director.SetState(new Probe("bottom", log) { Always = true, LogUpdates = true });
		director.PushState(new Probe("middle", log) { LogUpdates = true });
		director.PushState(new Probe("top", log) { PassOn = false, LogUpdates = true });
		director.PushDevState(new Probe("dev", log) { LogUpdates = true });
		ExitAt(director, 1);
		director.GetRunIterator().Count();
		// dev is updated first, from above the stack. top does not pass on, so middle is skipped,
		// but bottom still runs because AlwaysUpdate is true.
		Assert.Equal("dev.U top.U bottom.U", string.Join(" ", log.Where(e => e.EndsWith(".U"))));
	}

	[Fact]
	public void AwaitedFramePointsAndPostedActionsResumeOnTheLoopThread()
	{
		var director = NewDirector();
		long resumedAt = -1;
		Thread? resumedOn = null, postedOn = null;
		async void WaitTwoUpdates()
		{
			// The test expects this await to resume with FrameCount 2, on the loop thread.
			await director.UntilUpdate(2);
			resumedAt = director.FrameCount;
			resumedOn = Thread.CurrentThread;
		}
		var state = new Probe("s", []);
		state.OnUpdate = () =>
		{
			if (director.FrameCount == 0)
			{
				WaitTwoUpdates();
				// The pool thread only posts the action. If it ran the action itself, postedOn
				// would be the pool thread, and the assertion below requires the loop thread.
				Task.Run(() => director.ExecuteOnMainThread(() => postedOn = Thread.CurrentThread)).Wait();
			}
		};
		ExitAt(director, 5);
		var loopThread = Thread.CurrentThread;
		director.GetRunIterator(state).Count();
		Assert.Equal(2, resumedAt);
		Assert.Same(loopThread, resumedOn);
		Assert.Same(loopThread, postedOn);
	}

	private class AwaitingState : AppStateEx
	{
		public Thread? ResumedOn;

		protected override async void Pushed()
		{
			// Pushed of the state given to GetRunIterator runs as the loop starts, and this await
			// must still resume on the loop thread.
			await App.Director.UntilNewFrame();
			ResumedOn = Thread.CurrentThread;
		}
	}

	[Fact]
	public void AwaitsInTheFirstStatesPushedResumeOnTheLoopThread()
	{
		var director = NewDirector();
		var state = new AwaitingState();
		ExitAt(director, 3);
		director.GetRunIterator(state).Count();
		Assert.Same(Thread.CurrentThread, state.ResumedOn);
	}

	[Fact]
	public void WindowCloseAsksBeforeExitingAndLosingFocusPausesTheLoop()
	{
		var window = App.Window;
		var events = new EventWindow();
		App.Setters.Window = events;
		try
		{
			var director = NewDirector();
			director.AutoPause = true;
			bool cancel = true;
			director.ExitRequested += (_, e) => e.Cancel = cancel;
			using var frames = director.GetRunIterator(new AppState()).GetEnumerator();
			frames.MoveNext();

			Assert.True(events.RequestClose());
			events.Deactivate();
			// Closing was cancelled. With AutoPause, a deactivated window makes the next MoveNext
			// yield without advancing FrameCount.
			Assert.True(frames.MoveNext());
			Assert.Equal(1, director.FrameCount);
			events.Activate();
			Assert.True(frames.MoveNext());
			Assert.Equal(2, director.FrameCount);

			cancel = false;
			Assert.True(events.RequestClose());
			// With the handler no longer cancelling, the close request ends the loop.
			Assert.False(frames.MoveNext());
		}
		finally
		{
			App.Setters.Window = window;
		}
	}

	[Fact]
	public void FrameStepModeWaitsForTildeAndShiftTildeLeavesIt()
	{
		var platform = App.Platform;
		var stepping = new ScriptedPlatform();
		App.Setters.Platform = stepping;
		try
		{
			var director = NewDirector();
			director.EnableFrameStepMode = true;
			using var frames = director.GetRunIterator(new AppState()).GetEnumerator();
			var dontPresent = new List<bool>();
			void Step(params Key[] keys)
			{
				stepping.Input.Next(keys);
				Assert.True(frames.MoveNext());
				dontPresent.Add(frames.Current.DontPresent);
			}

			// Steps 1 and 3 leave DontPresent true and don't count as frames. Steps 2, 4 and 5
			// present, giving FrameCount 3, and Shift with tilde also turns frame-step mode off.
			Step();
			Step(Key.ViTildeBacktick);
			Step(Key.ViTildeBacktick);
			Step(Key.ViShift, Key.ViTildeBacktick);
			Step();
			Assert.Equal([true, false, true, false, false], dontPresent);
			Assert.Equal(3, director.FrameCount);
			Assert.False(director.EnableFrameStepMode);
		}
		finally
		{
			App.Setters.Platform = platform;
		}
	}

	[Fact]
	public void DebugTextGathersSubsystemsStatesAndHandlers()
	{
		var director = NewDirector();
		director.DebugMode = DebugMode.ShowDebugText;
		string text = "";
		director.RetrievingDebugText += (_, e) =>
		{
			e.AppendDebugText("from handler");
			text = e.GetDebugText();
		};
		ExitAt(director, 1);
		director.GetRunIterator(new Probe("s", []) { DebugText = "from state" }).Count();

		// The text gathers subsystem lines (the input manager's name), then the state's text
		// ending in a newline, and finally the handler's appended text.
		Assert.Contains("NullInputManager", text);
		Assert.Contains("from state\n", text);
		Assert.EndsWith("from handler", text);
		Assert.True(director.DebugTextRect?.Height > 0);
		// Values outside the DebugMode enum throw InvalidEnumArgumentException.
		Assert.Throws<InvalidEnumArgumentException>(() => director.DebugMode = (DebugMode)2);
	}

	/// <summary>
	/// Update sleeps 3 ms, so frames take real time for the fixed updates the test counts.
	/// </summary>
	private class CursorState() : AppStateEx(0.001f)
	{
		public Cursor? Cursor;
		public int FixedUpdates;

		protected override void Input(Action inputParent) => SetStateCursor(Cursor);
		protected override void Update(Action updateParent) => Thread.Sleep(3);
		protected override void FixedUpdate() => FixedUpdates++;
	}

	[Fact]
	public void StateCursorWinsOverTheDefaultAndFixedUpdatesFollowTheClock()
	{
		var director = NewDirector();
		var cursors = App.Window.Cursors;
		director.DefaultCursor = cursors.GetOSCursor(OSCursor.Default);
		var state = new CursorState { Cursor = cursors.GetOSCursor(OSCursor.Hand) };
		Task twoUpdates = state.UntilUpdate(2);
		using var frames = director.GetRunIterator(state).GetEnumerator();

		frames.MoveNext();
		Assert.Same(state.Cursor, cursors.CurrentCursor);
		Assert.False(twoUpdates.IsCompleted);
		// With no state cursor, the director's DefaultCursor is used.
		state.Cursor = null;
		frames.MoveNext();
		Assert.Same(director.DefaultCursor, cursors.CurrentCursor);
		Assert.True(twoUpdates.IsCompleted);
		// With the default cleared and the state cursor restored, the state cursor applies again
		// on the next frame.
		director.DefaultCursor = null;
		state.Cursor = cursors.GetOSCursor(OSCursor.Hand);
		frames.MoveNext();
		Assert.Same(state.Cursor, cursors.CurrentCursor);
		frames.MoveNext();
		Assert.True(state.FixedUpdates > 0);
		// The counter kept by FixedUpdate must match the count of the state's FixedUpdater.
		Assert.Equal(state.FixedUpdater.FixedUpdateCount, state.FixedUpdates);
		director.Exit();
		// A last MoveNext lets the loop process Exit and finish.
		frames.MoveNext();
	}
}
