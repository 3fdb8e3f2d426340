using Ixmeno.Application;
using Ixmeno.Audio.Null;
using Ixmeno.Developer;
using Ixmeno.Geometry;
using Ixmeno.Graphics.Null;
using Ixmeno.Logging;
using Ixmeno.Performance;
using Ixmeno.Platforms.Null;
using Ixmeno.Random;
using Ixmeno.Scripting;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Timing;
using Ixmeno.Windows;
using Ixmeno.Windows.Null;

namespace Ixmeno;

/// <summary>
/// Starts the engine on the Null window, renderer, audio and input backends and runs the Director's loop.
/// </summary>
public static class Program
{
	/// <summary>
	/// The optional first argument is the number of frames to run; without it the loop runs until the process is stopped.
	/// </summary>
	public static void Main(string[] args)
	{
		Start();
		long frames = args.Length > 0 ? long.Parse(args[0]) : long.MaxValue;
		App.Director.FrameEnded += (_, _) =>
		{
			if (App.Director.FrameCount >= frames)
				App.Director.Exit();
		};

		FastParallel.Start();
		App.Window.RunGameLoop(args, App.Director.GetRunIterator(new AppState()));
		FastParallel.Stop();
		Logger.Log($"Ran {App.Director.FrameCount} frames.");

		App.Input.Dispose();
		App.Audio.Dispose();
		App.Graphics.Dispose();
		App.Window.Close();
	}

	/// <summary>
	/// Creates the subsystems in the order their constructors need and sets them through App.Setters.
	/// </summary>
	public static void Start()
	{
		App.Setters.Platform = new NullPlatform();
		var window = new NullWindow(WindowMode.FixedWindow, IntVector2.Zero, new IntVector2(1280, 720), new ScreenMode(1280, 720, 60),
			false, VSyncMode.Off, AntialiasMode.None, 0, 0, "Ixmeno");
		App.Setters.Window = window;
		App.Setters.Graphics = new NullGraphicsManager(window);
		App.Setters.Audio = new NullAudioManager();
		App.Setters.Input = App.Platform.CreateInputManager(window);
		App.Setters.Clock = new RealTimeClock();
		App.Setters.Rand = new ThreadSafeFastRand();
		App.Setters.Preferences = new AppPreferences();

		App.Setters.BinarySerializer = new BinarySerializer();
		App.Setters.ObjectBitsSerializer = new ObjectBitsSerializer();
		var objectText = new ObjectTextSerializer();
		objectText.RegisterCustomSerializer(App.Graphics.Textures);
		objectText.RegisterCustomDeserializer(App.Graphics.Textures);
		objectText.RegisterCustomSerializer(App.Graphics.Shaders);
		objectText.RegisterCustomDeserializer(App.Graphics.Shaders);
		objectText.RegisterCustomSerializer(App.Audio.Sounds);
		objectText.RegisterCustomDeserializer(App.Audio.Sounds);
		objectText.RegisterCustomSerializer(App.Window.Cursors);
		objectText.RegisterCustomDeserializer(App.Window.Cursors);
		App.Setters.ObjectTextSerializer = objectText;

		App.Setters.Scripts = new ScriptManager();
		App.Setters.Director = new Director();
		App.Setters.Dev = new DeveloperTools();
		App.Director.PushDevState(App.Dev);
	}
}
