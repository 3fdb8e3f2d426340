using System.Reflection;
using Ixmeno.Application;
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Input;
using Ixmeno.Timing;
using Ixmeno.Windows;

namespace Ixmeno.Tests.Gui;

/// <summary>
/// A GuiRoot over an 800x600 rect pushed on its own Director, with scripted input: the buttons held
/// down, the cursor, the wheel and typed characters. Each Frame() shifts this frame's buttons to
/// last frame's and runs one Director frame (poll, GuiRoot.Input, Draw).
/// </summary>
sealed class GuiHarness : BaseInputFilter, IDisposable
{
	static readonly FieldInfo KeyboardField = typeof(Ixmeno.Input.Null.NullInputManager)
		.GetField("<Keyboard>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;

	readonly HashSet<InputButtonID> _down = new(), _wasDown = new();
	readonly Director _savedDirector = App.Director;
	readonly Keyboard _savedKeyboard = App.Keyboard;
	readonly Director _director = new();
	readonly IEnumerator<ApplicationMainIterationResult> _frames;
	IInputFilter? _inner;

	public readonly GuiRoot Root = new(new SimpleRectProvider(new Rect(0, 0, 800, 600)));
	public readonly Queue<char> Typed = new();
	public Vector2 Mouse = new(-100, -100);
	public float Wheel;

	public GuiHarness()
	{
		KeyboardField.SetValue(App.Input, new TypingKeyboard(App.Input, Typed));
		App.Setters.Director = _director;
		App.Input.InputFilter = this;
		_frames = _director.GetRunIterator(Root).GetEnumerator();
	}

	/// <summary>
	/// Runs one frame with the given buttons down (and nothing else).
	/// </summary>
	public void Frame(params InputButtonID[] down)
	{
		_wasDown.Clear();
		_wasDown.UnionWith(_down);
		_down.Clear();
		_down.UnionWith(down);
		// A field's or the root's own filter replaces this one; it is kept behind it.
		if(App.Input.InputFilter != this)
		{
			_inner = App.Input.InputFilter;
			App.Input.InputFilter = this;
		}
		_frames.MoveNext();
	}

	/// <summary>
	/// Moves the cursor and runs a frame; with pressing set the left button is down there.
	/// </summary>
	public void MouseAt(float x, float y, bool pressing = false)
	{
		Mouse = new Vector2(x, y);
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

	public override void FilterIsDown(InputButtonID id, InputButton button, ref bool isDown)
	{
		isDown = _down.Contains(id);
		_inner?.FilterIsDown(id, button, ref isDown);
	}

	public override void FilterWasDown(InputButtonID id, InputButton button, ref bool wasDown)
	{
		wasDown = _wasDown.Contains(id);
		_inner?.FilterWasDown(id, button, ref wasDown);
	}

	public override void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value) =>
		value = (int)(id == InputIntAxisID.CursorXLocation ? Mouse.X : Mouse.Y);

	public override void FilterPrevValue(InputIntAxisID id, InputIntAxis axis, ref int prevValue) =>
		prevValue = (int)(id == InputIntAxisID.CursorXLocation ? Mouse.X : Mouse.Y);

	public override void FilterValue(InputAxisID id, InputAxis axis, ref float value)
	{
		if(id == InputAxisID.MouseWheelVelocity)
			value = Wheel;
	}

	public void Dispose()
	{
		_director.Exit();
		while(_frames.MoveNext())
		{
		}
		App.Input.InputFilter = null;
		KeyboardField.SetValue(App.Input, _savedKeyboard);
		App.Setters.Director = _savedDirector;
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
