/*
 * Plays sounds through the shared App audio system and checks start times, position callbacks,
 * instance pooling, group speed and stopping. It also covers object-text round trips and
 * randomised sound effects. Playback advances on its own while the test sleeps, and positions and
 * callbacks are checked after HandleEvents.
 */
using Ixmeno.Audio;
using Ixmeno.Geometry;
using Xunit;

namespace Ixmeno.Tests.Media;

/// <summary>
/// Tests in the same xUnit collection do not run in parallel, so they take turns on the shared App.
/// </summary>
[Collection("App")]
public class SoundTests
{
	/// <summary>
	/// Loads a new ten-second WAV file.
	/// </summary>
	static Sound LoadLong(StreamingMode mode = StreamingMode.Auto) => App.Audio.Sounds.Load(SoundStreamTests.WriteWav(1, 1000, 10000), mode);

	[Theory]
	[InlineData(StreamingMode.Off)]
	[InlineData(StreamingMode.Auto)]
	public void SoundRoundTripsThroughObjectTextToTheCachedSoundOfItsMode(StreamingMode mode)
	{
		Sound sound = LoadLong(mode);
		// 10000 mono blocks at 1000 Hz last 10 seconds.
		Assert.Equal(10.0, (double)sound.Duration, 6);

		Assert.Same(sound, SpriteTests.RoundTrip(sound, out string text));
		// Only a non-default mode is written into the text.
		Assert.Equal(mode == StreamingMode.Auto, !text.Contains("StreamingMode"));
	}

	[Fact]
	public void PlayStartsAtTheStartTimeAndPositionCallbacksFireAsItAdvances()
	{
		App.Audio.HandleEvents();
		SoundInstance inst = App.Audio.Play(LoadLong(), start: 2.0);
		Assert.Equal(2.0, (double)inst.Position);
		Task reached = inst.UntilPosition(2.001);

		Thread.Sleep(20);
		App.Audio.HandleEvents();

		Assert.True((double)inst.Position > 2.01);
		Assert.True(reached.IsCompletedSuccessfully);

		// A callback 1 ms ahead, run only once, stops the instance when playback reaches it.
		inst.AddPositionCallback(inst.Position + 0.001, (_, _) => inst.Stop(), fireOnce: true);
		Thread.Sleep(20);
		App.Audio.HandleEvents();
		Assert.True(inst.IsStopped);
	}

	[Fact]
	public void InstanceReusedRightAfterItStoppedAdvancesOncePerUpdate()
	{
		Sound sound = LoadLong();
		App.Audio.HandleEvents();
		// The stopped instance may be handed out again at once. Both instances must then advance
		// alike, once per update.
		App.Audio.Play(sound).Stop();
		SoundInstance reused = App.Audio.Play(sound);
		SoundInstance fresh = App.Audio.Play(sound);

		Thread.Sleep(20);
		App.Audio.HandleEvents();

		Assert.Equal((double)fresh.Position, (double)reused.Position, 5);
		reused.Stop();
		fresh.Stop();

		// An owner that releases from its Stopped handler returns the instance to the pool once.
		SoundInstance owned = App.Audio.Play(sound);
		owned.Retain();
		owned.Stopped += (_, _) => owned.Release();
		owned.Stop();
		var live = Enumerable.Range(0, 16).Select(_ => App.Audio.Play(sound)).ToList();
		// If the Release in the Stopped handler returned the instance to the pool twice, two of
		// these plays could share one object.
		Assert.Equal(live.Count, live.Distinct().Count());
		live.ForEach(i => i.Stop());
	}

	[Fact]
	public void ChildOfASlowedGroupPlaysAtTheGroupSpeedUntilTheParentStopsAll()
	{
		Sound sound = LoadLong();
		AudioGroup parent = App.Audio.CreateAudioGroup("slowed", App.Audio.DefaultAudioGroup);
		parent.Speed = 0.5f;
		AudioGroup child = App.Audio.CreateAudioGroup("child", parent);
		App.Audio.HandleEvents();
		SoundInstance normal = App.Audio.Play(sound);
		SoundInstance slowed = App.Audio.Play(sound, child);

		Thread.Sleep(20);
		App.Audio.HandleEvents();

		Assert.True((double)normal.Position > 0);
		Assert.Equal((double)normal.Position / 2, (double)slowed.Position, 5);
		// The parent counts its child group's instance but not the one in the default group.
		Assert.Equal(1, parent.AllInstancesCount);
		parent.StopAll();
		Assert.Equal(0, parent.AllInstancesCount);
		normal.Stop();
		parent.Dispose();
	}

	[Fact]
	public void SoundEffectReadBackPlaysOneOfItsSoundsWithinItsRanges()
	{
		var sounds = new[] { LoadLong(), LoadLong() };
		// Volume ranges from 0.2 to 0.4, speed is fixed at 1.5 and the start position ranges from
		// 1 to 3 seconds, which the loop below checks over ten plays.
		var written = new SoundEffect(sounds, new Range<float>(0.2f, 0.4f), (Range<float>)1.5f, new Range<Timing.Time>(1, 3)) { Filter = FilterParams.Notch(440, 2) };
		SoundEffect effect = SpriteTests.RoundTrip(written, out _);
		Assert.Equal(written.Filter, effect.Filter);

		for (int i = 0; i < 10; i++)
		{
			SoundInstance inst = App.Audio.Play(effect);
			Assert.Contains(sounds, s => ReferenceEquals(s, inst.Sound));
			Assert.InRange(inst.Volume, 0.2f, 0.4f);
			Assert.Equal(1.5f, inst.Speed);
			Assert.InRange((double)inst.Position, 1, 3);
			inst.Stop();
		}
	}
}
