/*
 * Runs against the shared App window: one test loads a cursor from a PNG and checks its size, its
 * reuse on a second load and its text round trip, and the other times the game loop under an fps
 * limit.
 */
using System.Diagnostics;
using Ixmeno.Geometry;
using Ixmeno.Windows;
using Xunit;

namespace Ixmeno.Tests.Media;

[Collection("App")]
public class WindowTests
{
	static readonly string Png = SoundStreamTests.Data("pixels4x2.png");

	[Fact]
	public void CursorLoadsFromAPngOnceAndRoundTripsWithItsHotSpot()
	{
		Cursor made = App.Window.Cursors.Create(new Graphics.TextureData(new IntVector2(2, 2), 1));
		Cursor cursor = App.Window.Cursors.Load(Png, new IntVector2(1, 1), 2);
		// Keeps the created cursor reachable until after the load above.
		GC.KeepAlive(made);

		Assert.Equal(new IntVector2(8, 4), cursor.Size);
		Assert.Same(cursor, App.Window.Cursors.Load(Png));
		Assert.Same(cursor, SpriteTests.RoundTrip(cursor, out string text));
		Assert.Contains("HotSpot", text);

		Cursor beam = App.Window.Cursors.GetOSCursor(OSCursor.IBeam);
		Assert.True(beam.IsOSCursor);
		Assert.Same(beam, SpriteTests.RoundTrip(beam, out _));
	}

	[Fact]
	public void GameLoopWaitsOutTheFrameTimeOfItsFpsLimit()
	{
		App.Window.FpsLimit = 100;
		try
		{
			var watch = Stopwatch.StartNew();
			App.Window.RunGameLoop([], Enumerable.Repeat(default(ApplicationMainIterationResult), 6));
			// At 100 fps a frame takes 10 ms, so six iterations give 60 ms; asserting only 50
			// leaves a frame's slack.
			Assert.True(watch.ElapsedMilliseconds >= 50, $"{watch.ElapsedMilliseconds} ms");
		}
		finally
		{
			// Runs even when the assertion fails, since the window is shared across the App
			// collection.
			App.Window.FpsLimit = 0;
		}
	}
}
