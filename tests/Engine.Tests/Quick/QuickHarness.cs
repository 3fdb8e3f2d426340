using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Input;
using Ixmeno.Tests.AppArea;

namespace Ixmeno.Tests.Quick;

/// <summary>
/// A GuiRoot (by default a new one over 800x1000) run a frame at a time by calling its Input and Draw, with the cursor and the
/// buttons held down given by the test through App.Input's filter.
/// </summary>
sealed class QuickHarness : IDisposable
{
	public readonly GuiRoot Root;
	public readonly ScriptedInput Input = new() { Mouse = new(-1, -1) };

	/// <summary>
	/// Runs the given root, or a new one.
	/// </summary>
	public QuickHarness(GuiRoot? root = null)
	{
		Root = root ?? new GuiRoot(new SimpleRectProvider(new Rect(0, 0, 800, 1000)));
		App.Input.InputFilter = Input;
		Root.OnActivated();
	}

	/// <summary>
	/// Runs one frame with the given buttons down.
	/// </summary>
	public void Frame(params InputButtonID[] down)
	{
		Input.Next(down);
		App.Input.InputFilter = Input;
		Root.Input();
		Root.Draw();
	}

	/// <summary>
	/// Moves to the centre of the widget, then presses and releases the button there.
	/// </summary>
	public void Click(Widget widget, InputButtonID button = InputButtonID.MouseLeft)
	{
		Input.Mouse = widget.ScreenRect.Center;
		Frame();
		Frame(button);
		Frame();
	}

	/// <summary>
	/// The item of a context menu opened at the cursor, found below it.
	/// </summary>
	public Button MenuItem(string text)
		=> Enumerable.Range(0, 80).SelectMany(i => Root.GetWidgetsUnderPoint(Input.Mouse + new Vector2(10, i * 5))).OfType<Button>().First(b => b.Text == text);

	/// <summary>
	/// The widget and every widget in its children, depth first.
	/// </summary>
	public static IEnumerable<Widget> All(Widget widget)
		=> widget.Components.OfType<IEnumerable<Widget>>().SelectMany(c => c).SelectMany(All).Prepend(widget);

	public void Dispose()
	{
		Root.OnDeactivated();
		App.Input.InputFilter = null;
	}
}
