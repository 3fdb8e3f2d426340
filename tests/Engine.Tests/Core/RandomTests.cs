/*
 * Runs the same bound checks on FastRand, CryptoRand and SystemRand, then checks FastRand
 * features. These cover engine-type helpers, shuffling and picking, a weighted roulette wheel, and
 * state capture. FastRand and SystemRand are seeded, so their draws repeat from run to run, while
 * CryptoRand is a shared instance with no seed.
 */
using Ixmeno.Geometry;
using Ixmeno.Random;
using Ixmeno.Timing;
using Xunit;

namespace Ixmeno.Tests.Core;

public class RandomTests
{
	public static TheoryData<string> Kinds => new() { "fast", "crypto", "system" };

	static Rand Make(string kind) => kind switch
	{
		"fast" => new FastRand(7),
		"crypto" => CryptoRand.Instance,
		_ => new SystemRand(new System.Random(7)),
	};

	[Theory]
	[MemberData(nameof(Kinds))]
	public void IntegerAndFloatDrawsStayInsideInclusiveBounds(string kind)
	{
		Rand rand = Make(kind);
		// 2000 draws over five values make it practically certain that each value appears, so the
		// sets must equal -2..2 exactly, showing both bounds are inclusive.
		var ints = Enumerable.Range(0, 2000).Select(_ => rand.Int32(-2, 2)).ToHashSet();
		var bytes = Enumerable.Range(0, 2000).Select(_ => rand.Int8(-2, 2)).ToHashSet();
		Assert.Equal(new[] { -2, -1, 0, 1, 2 }, ints.Order());
		Assert.Equal(new sbyte[] { -2, -1, 0, 1, 2 }, bytes.Order());
		// The bounds (3, 1) are reversed; Single is expected to accept them and stay within 1..3,
		// while Int32 throws for a reversed pair.
		Assert.All(Enumerable.Range(0, 200).Select(_ => rand.Single(3, 1)), f => Assert.InRange(f, 1f, 3f));
		Assert.Throws<ArgumentOutOfRangeException>(() => rand.Int32(2, 1));
	}

	[Fact]
	public void EngineValuesFallInsideTheirRanges()
	{
		var rand = new FastRand(3);
		for (int i = 0; i < 200; i++)
		{
			// Rect(10, 20, 5, 2) spans X from 10 to 15 and Y from 20 to 22.
			Vector2 p = rand.PointInside(new Rect(10, 20, 5, 2));
			Assert.InRange(p.X, 10f, 15f);
			Assert.InRange(p.Y, 20f, 22f);
			Assert.InRange((float)rand.Direction(), Direction.LowerBound, Direction.UpperBound);
			Assert.InRange((double)rand.Time(1, 2), 1, 2);
			Assert.InRange(rand.Color(0.5f).R, 0f, 1f);
		}
	}

	[Fact]
	public void ShufflePickAndRemoveKeepTheElements()
	{
		var rand = new FastRand(5);
		int[] array = Enumerable.Range(0, 20).ToArray();
		rand.RandomizeOrder(array);
		// Seed 5 makes the shuffle repeatable; it must change the order yet keep the same 20
		// values.
		Assert.NotEqual(Enumerable.Range(0, 20), array);
		Assert.Equal(Enumerable.Range(0, 20), array.Order());

		// Picks among the three elements starting at index 5; here values equal indices, so the
		// result is 5 to 7.
		Assert.InRange(rand.SelectElement(Enumerable.Range(0, 20).ToArray(), 5, 3), 5, 7);
		var list = Enumerable.Range(0, 5).ToList();
		// Removes one of the two elements starting at index 1, so the result is 1 or 2 and the
		// list drops to four items.
		int removed = rand.RemoveElement(list, 1, 2);
		Assert.InRange(removed, 1, 2);
		Assert.DoesNotContain(removed, list);
		Assert.Equal(4, list.Count);
	}

	[Theory]
	[InlineData(1, 1)]
	public void IntRouletteWheelPicksByWeight(int w0, int w1)
	{
		var rand = new FastRand(11);
		var wheel = new IntRouletteWheel<string>();
		wheel.Add("a", w0);
		wheel.Add("b", w1);
		wheel.Add("never", 0);
		// With equal weights a share of 0.5 is expected; 70000 draws give a sampling error near
		// 0.002, well inside the 0.01 tolerance.
		const int n = 70000;
		int first = Enumerable.Range(0, n).Count(_ => wheel.PickRandom(rand).Object == "a");
		Assert.Equal((double)w0 / (w0 + w1), (double)first / n, 0.01);

		// Whatever RemoveRandom takes must never be picked again.
		var removed = wheel.RemoveRandom(rand);
		Assert.All(Enumerable.Range(0, 100), _ => Assert.NotEqual(removed.Object, wheel.PickRandom(rand).Object));
	}

	[Fact]
	public void FastRandStateReproducesTheSequence()
	{
		var rand = new FastRand(42);
		rand.UInt64();
		// State is captured after one draw, so the clone and the restored ThreadSafeFastRand must
		// both continue from the second value of the seed-42 sequence.
		rand.GetState(out ulong a, out ulong b);
		FastRand clone = rand.Clone();
		ulong[] expected = Enumerable.Range(0, 5).Select(_ => rand.UInt64()).ToArray();

		Assert.Equal(expected, Enumerable.Range(0, 5).Select(_ => clone.UInt64()));
		var other = new ThreadSafeFastRand(1);
		other.SetState(a, b);
		Assert.Equal(expected, Enumerable.Range(0, 5).Select(_ => other.UInt64()));
		// Reseeding restarts the sequence, matching the first draw of a fresh FastRand(42).
		other.Reseed(42);
		Assert.Equal(new FastRand(42).UInt64(), other.UInt64());
	}
}
