using Ixmeno.Input;
using Ixmeno.Input.Null;
using Ixmeno.Platforms.Null;
using Ixmeno.Windows;
using Ixmeno.Windows.Null;
using Ixmeno.Geometry;

namespace Ixmeno.Tests.AppArea;

/// <summary>
/// Input for a NullInputManager: the buttons down now and in the frame before, the axis values and the cursor, which
/// reads the same now and in the frame before. An inner filter (one a widget installed in its place) may change the
/// buttons after it.
/// </summary>
public class ScriptedInput : BaseInputFilter
{
	public readonly HashSet<InputButtonID> Down = new(), Was = new();
	public readonly Dictionary<InputAxisID, float> Axes = new();
	public Vector2 Mouse;
	public IInputFilter? Inner;

	public void Next(params Key[] down) => Next(down.Select(k => k.ToInputButtonID()).ToArray());

	/// <summary>
	/// Starts a new frame: what was down becomes "was down" and the given buttons are down.
	/// </summary>
	public void Next(InputButtonID[] down)
	{
		Was.Clear();
		Was.UnionWith(Down);
		Down.Clear();
		Down.UnionWith(down);
	}

	public override void FilterIsDown(InputButtonID id, InputButton button, ref bool isDown)
	{
		isDown = Down.Contains(id);
		Inner?.FilterIsDown(id, button, ref isDown);
	}

	public override void FilterWasDown(InputButtonID id, InputButton button, ref bool wasDown)
	{
		wasDown = Was.Contains(id);
		Inner?.FilterWasDown(id, button, ref wasDown);
	}

	public override void FilterValue(InputAxisID id, InputAxis axis, ref float value) => Axes.TryGetValue(id, out value);
	public override void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value)
		=> value = (int)(id == InputIntAxisID.CursorXLocation ? Mouse.X : Mouse.Y);
	public override void FilterPrevValue(InputIntAxisID id, InputIntAxis axis, ref int value)
		=> value = (int)(id == InputIntAxisID.CursorXLocation ? Mouse.X : Mouse.Y);

	public static NullInputManager Manager(out ScriptedInput input)
	{
		input = new ScriptedInput();
		return new NullInputManager { InputFilter = input };
	}
}

/// <summary>
/// A platform whose input managers read one ScriptedInput, for the Director's frame-step input.
/// </summary>
public class ScriptedPlatform : NullPlatform
{
	public readonly ScriptedInput Input = new();

	public override InputManager CreateInputManager(Window window) => new NullInputManager { InputFilter = Input };
}

/// <summary>
/// A null window whose close and focus events the test raises.
/// </summary>
public class EventWindow() : NullWindow(WindowMode.FixedWindow, IntVector2.Zero, new IntVector2(640, 480), new ScreenMode(640, 480, 60),
	false, VSyncMode.Off, AntialiasMode.None, 0, 0, "test")
{
	public bool RequestClose() => InvokeClosing();
	public void Deactivate() => InvokeDeactivated();
	public void Activate() => InvokeActivated();
}
