/*
 * Checks WeakEventHandler against a Source with three kinds of event. One is an explicit interface
 * event backed by a private delegate field, one is a protected event reached with nonPublic, and
 * one is static. Handlers subscribed through WeakEventHandler must all fire, all be removed by
 * Unsubscribe, and detach on the next raise once their listener has been collected.
 * Source.Handlers counts delegates across the three events.
 */
using System.Runtime.CompilerServices;
using Ixmeno.Events;
using Xunit;

namespace Ixmeno.Tests.Core;

public class EventsTests
{
	public interface INotify
	{
		event EventHandler<EventArgs> Changed;
	}

	public class Source : INotify
	{
		EventHandler<EventArgs>? _changed;
		/// <summary>
		/// Implemented explicitly, so the event is reachable only through INotify; the tests
		/// subscribe with INotify as the type argument.
		/// </summary>
		event EventHandler<EventArgs> INotify.Changed { add => _changed += value; remove => _changed -= value; }
		protected event EventHandler<EventArgs>? Hidden;
		public static event EventHandler<EventArgs>? Shared;

		public void Raise()
		{
			_changed?.Invoke(this, EventArgs.Empty);
			Hidden?.Invoke(this, EventArgs.Empty);
			Shared?.Invoke(this, EventArgs.Empty);
		}

		public int Handlers => (_changed?.GetInvocationList().Length ?? 0) + (Hidden?.GetInvocationList().Length ?? 0) + (Shared?.GetInvocationList().Length ?? 0);
	}

	class Listener
	{
		public int Calls;
		public void On(object? sender, EventArgs e) => Calls++;
	}

	[Fact]
	public void WeakHandlersReachExplicitProtectedAndStaticEventsUntilUnsubscribed()
	{
		var source = new Source();
		var listener = new Listener();
		WeakEventHandler.Subscribe<INotify, EventArgs>(source, "Changed", listener.On);
		WeakEventHandler.Subscribe<Source, EventArgs>(source, "Hidden", listener.On, nonPublic: true);
		WeakEventHandler.SubscribeStatic<EventArgs>(typeof(Source), nameof(Source.Shared), listener.On);
		source.Raise();
		Assert.Equal(3, listener.Calls);

		WeakEventHandler.Unsubscribe<INotify, EventArgs>(source, "Changed", listener.On);
		WeakEventHandler.Unsubscribe<Source, EventArgs>(source, "Hidden", listener.On, nonPublic: true);
		// The static event is removed with Type as the type argument and the Type object as the
		// source.
		WeakEventHandler.Unsubscribe<Type, EventArgs>(typeof(Source), nameof(Source.Shared), listener.On);
		source.Raise();
		Assert.Equal(3, listener.Calls);
		Assert.Equal(0, source.Handlers);
		// Without nonPublic the protected event is expected to be refused with
		// InvalidOperationException.
		Assert.Throws<InvalidOperationException>(() => WeakEventHandler.Subscribe<Source, EventArgs>(source, "Hidden", listener.On));
	}

	[Fact]
	public void WeakHandlerDetachesOnceItsTargetIsCollected()
	{
		var source = new Source();
		SubscribeListenerNothingHolds(source);
		GC.Collect();
		GC.WaitForPendingFinalizers();
		// After collection the weak wrapper is still attached; only raising the event lets it find
		// its target gone and remove itself.
		Assert.Equal(1, source.Handlers);
		source.Raise();
		Assert.Equal(0, source.Handlers);
	}

	/// <summary>
	/// NoInlining keeps the Listener out of the caller's frame, so the weak subscription is its
	/// only reference.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static void SubscribeListenerNothingHolds(Source source)
	{
		WeakEventHandler.Subscribe<INotify, EventArgs>(source, "Changed", new Listener().On);
	}
}
