/*
 * Exercises the pooling types: ObjectPool's static hooks across an alloc, recycle, alloc cycle,
 * and TempStringBuilder's reset on reuse. It also runs FixedSizePool with four threads taking and
 * putting 32 objects, and ReferenceCounted retain and release under contention. RunOnThreads
 * starts its four threads behind a barrier so the bodies overlap.
 */
using System.Text;
using Ixmeno.Pooling;
using Xunit;

namespace Ixmeno.Tests.Core;

public class PoolingTests
{
	sealed class Pooled
	{
		public int Uses;
		public bool Clean = true;
	}

	[Fact]
	public void ObjectPoolReusesRecycledObjectsPastItsFirstCapacity()
	{
		int allocated = 0;
		// The hooks are static on ObjectPool<Pooled>, so they apply to every use of that pool type
		// in the process.
		ObjectPool<Pooled>.Allocator = () => { allocated++; return new Pooled(); };
		ObjectPool<Pooled>.Initializer = static (ref Pooled p) => { p.Uses++; p.Clean = false; };
		ObjectPool<Pooled>.Deinitializer = static p => p.Clean = true;

		var first = Enumerable.Range(0, 20).Select(_ => ObjectPool<Pooled>.Alloc()).ToList();
		first.ForEach(ObjectPool<Pooled>.Recycle);
		Assert.All(first, p => Assert.True(p.Clean));
		var second = Enumerable.Range(0, 20).Select(_ => ObjectPool<Pooled>.Alloc()).ToList();

		// Twenty allocations in all means the second round came entirely from recycled objects;
		// the initializer ran on each object twice, so Uses is 2.
		Assert.Equal(20, allocated);
		Assert.Equal(first.ToHashSet(), second.ToHashSet());
		Assert.All(second, p => Assert.Equal(2, p.Uses));
	}

	[Fact]
	public void TempStringBuilderComesBackEmpty()
	{
		using (TempStringBuilder t = TempStringBuilder.Alloc("ab", out StringBuilder builder))
		{
			builder.Append('c');
			Assert.Equal("abc", ((StringBuilder)t).ToString());
		}
		using (TempStringBuilder.Alloc(out StringBuilder again))
			Assert.Equal(0, again.Length);
	}

	[Fact]
	public void FixedSizePoolKeepsEveryObjectUnderConcurrentTakesAndPuts()
	{
		var pool = new FixedSizePool<object>(64);
		object[] objects = Enumerable.Range(0, 32).Select(_ => new object()).ToArray();
		Assert.All(objects, o => Assert.True(pool.TryPut(o)));

		RunOnThreads(() =>
		{
			for (int i = 0; i < 100000; i++)
			{
				// Each thread puts back only what it just took, so the pool never holds more than
				// 32 of its 64 slots and a put should never be refused.
				if (pool.TryTake(out object? o) && !pool.TryPut(o))
					throw new InvalidOperationException("The pool refused an object it had room for.");
			}
		});

		// All 32 objects must be back, with none lost or duplicated by the concurrent takes and
		// puts.
		Assert.Equal(32, pool.Count);
		var left = new HashSet<object>();
		while (pool.TryTake(out object? o))
			left.Add(o);
		Assert.Equal(objects.ToHashSet(), left);
	}

	sealed class Counted : ReferenceCounted
	{
		public int Destroyed;
		protected override void Destroy() => Destroyed++;
	}

	[Fact]
	public void ReferenceCountSurvivesRetainAndReleaseFromSeveralThreads()
	{
		var counted = new Counted();
		RunOnThreads(() =>
		{
			for (int i = 0; i < 200000; i++)
			{
				// Each Retain is matched by a Release, so the count returns to where it started
				// and Destroy must not run during the loops.
				counted.Retain();
				counted.Release();
			}
		});

		Assert.Equal(0, counted.Destroyed);
		// This unmatched Release drops the initial reference, so Destroy runs once and any later
		// Retain throws.
		counted.Release();
		Assert.Equal(1, counted.Destroyed);
		Assert.Throws<InvalidOperationException>(() => counted.Retain());
	}

	static void RunOnThreads(Action body)
	{
		Exception? error = null;
		using var start = new Barrier(4);
		var threads = Enumerable.Range(0, 4).Select(_ => new Thread(() =>
		{
			// The barrier holds every thread until all four are ready; a thread's exception is
			// stored in error, where a later one overwrites an earlier.
			try { start.SignalAndWait(); body(); }
			catch (Exception e) { error = e; }
		})).ToList();
		threads.ForEach(t => t.Start());
		threads.ForEach(t => t.Join());
		Assert.Null(error);
	}
}
