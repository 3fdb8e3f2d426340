/*
 * Checks three engine collections. A MinQueue is fed 200 seeded random values, thinned by
 * RemoveWhere, then drained under a reversed comparer. A WeakCollection must drop an item only it
 * referenced once the GC runs. A ReversibleDictionary must refuse a value already held by another
 * key.
 */
using System.Runtime.CompilerServices;
using Ixmeno.Collections;
using Xunit;

namespace Ixmeno.Tests.Core;

public class CollectionsTests
{
	[Fact]
	public void MinQueueDequeuesInOrderAfterRemovalsAndAComparerChange()
	{
		var rand = new Ixmeno.Random.FastRand(9);
		var queue = new MinQueue<int>();
		var expected = new List<int>();
		for (int i = 0; i < 200; i++)
		{
			int v = rand.Int32(0, 50);
			queue.Enqueue(v);
			expected.Add(v);
		}
		// RemoveWhere must report the same count as List.RemoveAll on the mirror list, which then
		// stays in step with the queue.
		Assert.Equal(expected.RemoveAll(v => v % 3 == 0), queue.RemoveWhere(v => v % 3 == 0));
		expected.Sort();
		Assert.Equal(expected[..10], Enumerable.Range(0, 10).Select(_ => queue.Dequeue()));
		expected.RemoveRange(0, 10);

		// After the comparer is swapped the remaining items must come out largest first, so the
		// queue has to reorder what it already holds.
		queue.Comparer = Comparer<int>.Create((a, b) => b.CompareTo(a));
		var drained = new List<int>();
		while (queue.Count > 0)
			drained.Add(queue.Dequeue());
		expected.Reverse();
		Assert.Equal(expected, drained);
		Assert.Throws<InvalidOperationException>(() => queue.Peek());
	}

	[Fact]
	public void WeakCollectionEnumeratesOnlyLiveItems()
	{
		var kept = new object();
		var items = new WeakCollection<object>(2, true);
		items.Add(kept);
		AddItemNothingHolds(items);
		GC.Collect();
		Assert.Equal([kept], items);
		Assert.True(items.Remove(kept));
		Assert.Empty(items);
		GC.KeepAlive(kept);
	}

	/// <summary>
	/// NoInlining keeps the new object out of the test method's frame, so nothing roots it when
	/// GC.Collect runs.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static void AddItemNothingHolds(WeakCollection<object> items) => items.Add(new object());

	[Fact]
	public void ReversibleDictionaryKeepsEachValueWithOneKey()
	{
		var dict = new ReversibleDictionary<string, int> { ["a"] = 1, ["b"] = 2 };
		// Reassigning key a from 1 to 3 frees value 1, but value 2 stays bound to b until b is
		// removed, so assigning it to c throws until then.
		dict["a"] = 3;
		Assert.Throws<ArgumentException>(() => dict["c"] = 2);
		Assert.Throws<ArgumentException>(() => dict.Add("a", 5));
		Assert.True(dict.Remove("b"));
		dict["c"] = 2;
		Assert.Equal(new Dictionary<string, int> { ["a"] = 3, ["c"] = 2 }, dict.ToDictionary());
	}
}
