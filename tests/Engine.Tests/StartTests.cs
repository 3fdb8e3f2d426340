using Xunit;

namespace Ixmeno.Tests;

[Collection("App")]
public class StartTests
{
	[Fact]
	public void DirectorLoopRunsFramesWithTheDeveloperToolsAndExits()
	{
		var director = new Application.Director();
		App.Setters.Director = director;
		// Pushes the developer state before the loop starts.
		director.PushDevState(App.Dev);
		// Exits once the fifth frame ends, so exactly five frames run.
		director.FrameEnded += (_, _) =>
		{
			if (director.FrameCount >= 5)
				director.Exit();
		};
		App.Window.RunGameLoop([], director.GetRunIterator(new Application.AppState()));
		Assert.Equal(5, director.FrameCount);
	}
}
