/*
 * Checks the timing types with binary fractions, so the Time comparisons are exact. It covers
 * Clock scaling, capping, pausing and deadlines, plus FixedUpdater step counts and its filter. It
 * also covers Repeater's initial delay and repeat interval, Time's NaN handling and conversions,
 * and Range<Time> read from object text in both block and tuple forms.
 */
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Timing;
using Xunit;

namespace Ixmeno.Tests.Core;

public class TimingTests
{
	[Fact]
	public void ClockScalesCapsAndPausesAndCompletesUntilElapsed()
	{
		var clock = new Clock { ScaleFactor = 0.5f, MaxDeltaTime = 0.375 };
		Task elapsed = clock.UntilElapsed(0.5);
		Task at = clock.UntilTime(0.625);

		// Advance(1) scaled by 0.5 gives 0.5, which MaxDeltaTime cuts to 0.375; while paused, time
		// does not move.
		clock.Advance(1);
		Assert.Equal(0.375, (double)clock.DeltaTime);
		clock.Paused = true;
		clock.Advance(1);
		Assert.Equal(Time.Zero, clock.DeltaTime);
		Assert.Equal(0.375, (double)clock.Time);
		Assert.False(elapsed.IsCompleted);

		clock.Paused = false;
		// 0.25 scales to 0.125, taking Time to 0.5, which completes the 0.5 elapsed wait but not
		// the wait for 0.625.
		clock.Advance(0.25);
		Assert.Equal(0.5, (double)clock.Time);
		Assert.True(elapsed.IsCompleted);
		Assert.False(at.IsCompleted);
		// SetTime jumps from 0.5 to 0.75, completing the 0.625 wait and recording the jump as a
		// 0.25 delta.
		clock.SetTime(0.75);
		Assert.True(at.IsCompleted);
		Assert.Equal(0.25, (double)clock.DeltaTime);
	}

	[Fact]
	public void FixedUpdaterRunsWholeStepsAndDropsFilteredOnes()
	{
		var updater = new FixedUpdater(0.25);
		int actions = 0;
		Task third = updater.UntilFixedUpdate(3);

		// 0.625 holds two whole 0.25 steps; the leftover 0.125 is half a step, so TValue is 0.5.
		Assert.Equal(2, updater.Advance(0.625, () => actions++));
		Assert.Equal(2, actions);
		Assert.Equal(0.5, (double)updater.LogicalTime);
		Assert.Equal(0.5f, updater.TValue, 4);
		Assert.False(third.IsCompleted);

		updater.UpdateFilter = u => u.LogicalTime != 0.75;
		// The carried 0.125 plus 0.5 makes 0.625, two more steps; the filter rejects one, so one
		// action runs, yet logical time still passes through both to reach 1.0, while
		// FixedUpdateCount reaches 3 and completes the wait for update 3.
		Assert.Equal(1, updater.Advance(0.5, () => actions++));
		Assert.Equal(3, updater.FixedUpdateCount);
		Assert.Equal(1.0, (double)updater.LogicalTime);
		Assert.True(third.IsCompleted);
	}

	[Fact]
	public void RepeaterTicksAfterTheInitialThenEachRepeatInterval()
	{
		var repeater = new Repeater(0.5, 0.25);
		// The first tick comes at 0.5, the initial delay, and the next at 0.75, one repeat
		// interval later; 0.625 and 0.875 fall between.
		bool[] ticks = new[] { 0, 0.25, 0.5, 0.625, 0.75, 0.875 }.Select(t => repeater.Tick(t)).ToArray();
		Assert.Equal(new[] { false, false, true, false, true, false }, ticks);

		repeater.Reset();
		// After Reset neither 2 nor 2.25 ticks, so the old schedule does not carry over; under it,
		// 2 would already be past due.
		Assert.False(repeater.Tick(2));
		Assert.False(repeater.Tick(2.25));
	}

	[Fact]
	public void TimeNaNEqualsItselfAndSortsFirstButCompareOperatorsFail()
	{
		// Dictionary lookup treats NaN as equal to itself, while == returns false and CompareTo
		// puts NaN below MinValue.
		var byTime = new Dictionary<Time, int> { [Time.NaN] = 1 };
		Assert.True(byTime.ContainsKey(Time.FromSeconds(double.NaN)));
		Time nan = Time.NaN;
		Assert.True(Time.IsNaN(nan));
		Assert.False(nan == Time.FromSeconds(double.NaN));
		Assert.True(Time.NaN.CompareTo(Time.MinValue) < 0);
		// 1.5 minutes converts to 90 seconds.
		Assert.Equal(Time.FromSeconds(90), (Time)TimeSpan.FromMinutes(1.5));
		Assert.Equal("2.50", $"{(Time)2.5:0.00}");
	}

	/// <summary>
	/// Both forms must parse to 0.25..1.5, the tuple form with the fraction 1/4, and the value
	/// written back must read the same.
	/// </summary>
	[Theory]
	[InlineData("Start = { Min = 0.25\nMax = 1.5 }")]
	[InlineData("Start = ( 1/4, 1.5 )")]
	public void RangeOfTimeRoundTripsThroughObjectText(string text)
	{
		var s = new ObjectTextSerializer();
		var range = s.ReadFromPath<Range<Time>>(OTFileNode.Parse(text), "Start");
		Assert.Equal(new Range<Time>(0.25, 1.5), range);

		var root = new OTFileNode();
		s.WriteToPath(root, "Start", range);
		Assert.Equal(range, s.ReadFromPath<Range<Time>>(OTFileNode.Parse(OTWriter.WriteFile(root)), "Start"));
	}
}
