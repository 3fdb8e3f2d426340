using Ixmeno.Application;
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Input;
using Ixmeno.Input.Null;
using Ixmeno.Tests.AppArea;
using Ixmeno.Timing;
using Ixmeno.Windows;

namespace Ixmeno.Tests.Gui;

/// <summary>
/// A GuiRoot over an 800x600 rect pushed on its own Director, with scripted input: the buttons held
/// down, the cursor, the wheel (Input.Axes) and typed characters, on an input manager of its own whose
/// keyboard types them. Each Frame() shifts this frame's buttons to last frame's and runs one Director
/// frame (poll, GuiRoot.Input, Draw).
/// </summary>
sealed class GuiHarness : IDisposable
{
	readonly Director _savedDirector = App.Director;
	readonly InputManager _savedInput = App.Input;
	readonly Director _director = new();
	readonly IEnumerator<ApplicationMainIterationResult> _frames;

	public readonly GuiRoot Root;
	public readonly Queue<char> Typed = new();
	public readonly ScriptedInput Input = new() { Mouse = new(-100, -100) };

	public GuiHarness()
	{
		App.Setters.Input = new TypingInputManager(Typed) { InputFilter = Input };
		App.Setters.Director = _director;
		// The root reads the cursor of the input manager it is made under.
		Root = new(new SimpleRectProvider(new Rect(0, 0, 800, 600)));
		_frames = _director.GetRunIterator(Root).GetEnumerator();
	}

	/// <summary>
	/// Runs one frame with the given buttons down (and nothing else).
	/// </summary>
	public void Frame(params InputButtonID[] down)
	{
		Input.Next(down);
		// A field's or the root's own filter replaces this one; it is kept behind it.
		if(App.Input.InputFilter != Input)
		{
			Input.Inner = App.Input.InputFilter;
			App.Input.InputFilter = Input;
		}
		_frames.MoveNext();
	}

	/// <summary>
	/// Moves the cursor and runs a frame; with pressing set the left button is down there.
	/// </summary>
	public void MouseAt(float x, float y, bool pressing = false)
	{
		Input.Mouse = new Vector2(x, y);
		if(pressing)
			Frame(InputButtonID.MouseLeft);
		else
			Frame();
	}

	/// <summary>
	/// A press and a release at the point, with a frame to settle first.
	/// </summary>
	public void Click(float x, float y)
	{
		MouseAt(x, y);
		MouseAt(x, y, true);
		MouseAt(x, y);
	}

	/// <summary>
	/// Ctrl (the platform's command key here) and then the key, over three frames.
	/// </summary>
	public void Ctrl(InputButtonID key)
	{
		Frame(InputButtonID.ViKeyControl, InputButtonID.ViKeyPlatformCmdCtrl);
		Frame(InputButtonID.ViKeyControl, InputButtonID.ViKeyPlatformCmdCtrl, key);
		Frame();
	}

	public void Type(string text)
	{
		foreach(char c in text)
			Typed.Enqueue(c);
		Frame();
	}

	public void Wait(double seconds) => App.Clock.SetTime(App.Clock.Time + Time.FromSeconds(seconds));

	public void Dispose()
	{
		_director.Exit();
		while(_frames.MoveNext())
		{
		}
		App.Setters.Input = _savedInput;
		App.Setters.Director = _savedDirector;
	}

	/// <summary>
	/// The Null input manager with the typing keyboard.
	/// </summary>
	sealed class TypingInputManager : NullInputManager
	{
		public override Keyboard Keyboard { get; }

		public TypingInputManager(Queue<char> typed) => Keyboard = new TypingKeyboard(this, typed);
	}

	/// <summary>
	/// The Null keyboard with a queue of typed characters.
	/// </summary>
	sealed class TypingKeyboard(InputManager im, Queue<char> typed) : Keyboard(im)
	{
		public override event EventHandler<CharTypedEventArgs> CharTyped { add { } remove { } }
		public override int TypedCharacterCount => typed.Count;
		public override char DequeueTypedChar() => typed.Dequeue();
		public override char PeekTypedChar() => typed.Peek();
		public override ViKey GetPlatformCmdCtrlKey() => ViKey.Control;
		public override void EnableIME(IntRect textBoxRect) { }
		public override void DisableIME() { }
	}
}
