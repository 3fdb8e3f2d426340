/*
 * Checks FastParallel, FloatLookupTable and SparseEventManager. FastParallel.For must hand each
 * index of the range to exactly one chunk and, with copyStackData, give each worker the innermost
 * DataStack frame. It must also surface a chunk's exception to the caller, either directly or as
 * the single inner exception of an AggregateException.
 */
using Ixmeno.Performance;
using Ixmeno.Pooling;
using Xunit;

namespace Ixmeno.Tests.Core;

public class PerformanceTests
{
	[Fact]
	public void FastParallelCoversTheRangeOnceAndCarriesStackData()
	{
		if (!FastParallel.IsRunning) FastParallel.Start();
		int[] hits = new int[1000];
		int wrongStackData = 0;
		// Frames are pushed outer then inner under the same key, so workers must see "inner"; once
		// the usings dispose both frames the key is gone.
		using (DataStack.PushStackFrame("key", "outer"))
		using (DataStack.PushStackFrame("key", "inner"))
		using (var data = TempWrapper<int[]>.Alloc(hits))
		{
			FastParallel.For(0, hits.Length, (min, max, d) =>
			{
				if (!DataStack.TryGetValue("key", out object value) || (string)value != "inner")
					Interlocked.Increment(ref wrongStackData);
				int[] array = ((TempWrapper<int[]>)d!).Value;
				for (int i = min; i < max; i++)
					Interlocked.Increment(ref array[i]);
			}, data, copyStackData: true);
		}
		Assert.All(hits, h => Assert.Equal(1, h));
		Assert.Equal(0, wrongStackData);
		Assert.False(DataStack.TryGetValue("key", out _));

		Exception? error = Record.Exception(() => FastParallel.For(0, hits.Length, (min, max, _) =>
		{
			if (min <= 500 && 500 < max)
				throw new InvalidOperationException();
		}));
		Assert.IsType<InvalidOperationException>(error is AggregateException a ? Assert.Single(a.InnerExceptions) : error);
	}

	[Fact]
	public void FloatLookupTableMapsTOntoTheNormalizedFunction()
	{
		// Eleven samples over 10..20 put entries at t = 0, 0.1, ..., 1. For 13.4, t = 0.34: Lookup
		// gives the entry for 0.3, which is 0.09, and LookupLerp blends 0.09 and 0.16 by 0.4,
		// giving 0.118. Inputs outside the range give the end values 0 and 1.
		var table = new FloatLookupTable(10, 20, 11, s => s * s);
		Assert.Equal(0.09f, table.Lookup(13.4f), 5);
		Assert.Equal(0.118f, table.LookupLerp(13.4f), 5);
		Assert.Equal(0f, table.LookupLerp(-5));
		Assert.Equal(1f, table.Lookup(99));
	}

	[Fact]
	public void SparseEventsCombineAndRemoveHandlers()
	{
		var events = new SparseEventManager();
		var key = new SparseEventKey();
		Assert.Null(events.Get<EventHandler>(key));

		var calls = new List<string>();
		EventHandler a = (_, _) => calls.Add("a"), b = (_, _) => calls.Add("b");
		// Each Add passes the combine step and each Remove the subtraction, so Get returns the
		// combined delegate and returns null once both handlers are gone.
		events.Add(key, a, static (cur, h) => cur + h);
		events.Add(key, b, static (cur, h) => cur + h);
		Assert.Null(events.Get<EventHandler>(new SparseEventKey()));
		events.Get<EventHandler>(key)!(null, EventArgs.Empty);
		events.Remove(key, a, static (cur, h) => cur - h);
		events.Get<EventHandler>(key)!(null, EventArgs.Empty);
		events.Remove(key, b, static (cur, h) => cur - h);

		// "a" and "b" come from the first call, and "b" alone comes after a is removed.
		Assert.Equal(new[] { "a", "b", "b" }, calls);
		Assert.Null(events.Get<EventHandler>(key));
	}
}
