/*
 * Checks the engine's awaitable helpers. The first test installs a QueueingSyncContext and expects
 * each continuation to run only when HandleQueue is called: after a resume from another thread,
 * after value changes, and after an event. It restores the previous context afterwards. The second
 * test checks that CancelAll cancels pending value waits and leaves the queue usable.
 */
using Ixmeno.Async;
using Xunit;

namespace Ixmeno.Tests.Core;

public class AsyncTests
{
	public event EventHandler<UnhandledExceptionEventArgs>? Raised;

	[Fact]
	public void AwaitsResumeInTheQueueingContextOnlyWhenItsQueueIsHandled()
	{
		SynchronizationContext? old = SynchronizationContext.Current;
		var context = new QueueingSyncContext();
		SynchronizationContext.SetSynchronizationContext(context);
		try
		{
			var resumer = new AwaitResumer<int>();
			var values = new UntilValueTaskQueue<int>();
			var steps = new List<string>();
			async Task Run()
			{
				// Resume runs on a separate thread, yet steps stays empty until HandleQueue,
				// showing the continuation was posted to the captured context rather than run
				// inline.
				steps.Add($"resumed {await resumer.UntilResumed()}");
				await values.UntilDelta(2);
				steps.Add($"value {values.Value}");
				var e = await Until.Event<UnhandledExceptionEventArgs>(this, nameof(Raised));
				steps.Add($"event {e.ExceptionObject}");
			}
			Task run = Run();

			var thread = new Thread(() => resumer.Resume(5));
			thread.Start();
			thread.Join();
			Assert.Empty(steps);
			context.HandleQueue();
			Assert.Equal(["resumed 5"], steps);

			// Both writes land before HandleQueue, so the queued continuation reads the latest
			// Value, 3.
			values.Value = 1;
			values.Value = 3;
			context.HandleQueue();
			Raised?.Invoke(this, new UnhandledExceptionEventArgs("x", false));
			context.HandleQueue();
			Assert.Equal(["resumed 5", "value 3", "event x"], steps);
			// Until.Event is expected to remove its own handler after the event fires, leaving
			// Raised with no subscribers.
			Assert.Null(Raised);
			Assert.True(run.IsCompletedSuccessfully);
		}
		finally
		{
			SynchronizationContext.SetSynchronizationContext(old);
		}
	}

	[Fact]
	public void CancelAllCancelsWaitersAndFreesTheirTargets()
	{
		var values = new UntilValueTaskQueue<int>();
		Task a = values.UntilValue(4), b = values.UntilValue(4), c = values.UntilValue(6);
		// Two waits on 4 and one on 6 give a Count of 2, so Count tracks distinct target values,
		// not waiters.
		Assert.Equal(2, values.Count);
		values.CancelAll();
		Assert.True(a.IsCanceled && b.IsCanceled && c.IsCanceled);
		Task again = values.UntilValue(4);
		values.Value = 4;
		Assert.True(again.IsCompletedSuccessfully);
		Assert.Same(Task.CompletedTask, values.UntilValue(3));
	}
}
