using Ixmeno.Input;
using Ixmeno.Input.Null;
using Ixmeno.Platforms.Null;
using Ixmeno.Windows;
using Ixmeno.Windows.Null;
using Ixmeno.Geometry;

namespace Ixmeno.Tests.AppArea;

/// <summary>
/// Input for a NullInputManager: the keys down now and in the frame before, and the axis values.
/// </summary>
public class ScriptedInput : BaseInputFilter
{
	public readonly HashSet<InputButtonID> Down = new(), Was = new();
	public readonly Dictionary<InputAxisID, float> Axes = new();
	public readonly Dictionary<InputIntAxisID, int> IntAxes = new();

	/// <summary>
	/// Starts a new frame: what was down becomes "was down" and the given keys are down.
	/// </summary>
	public void Next(params Key[] down)
	{
		Was.Clear();
		Was.UnionWith(Down);
		Down.Clear();
		Down.UnionWith(down.Select(k => k.ToInputButtonID()));
	}

	public override void FilterIsDown(InputButtonID id, InputButton button, ref bool isDown) => isDown = Down.Contains(id);
	public override void FilterWasDown(InputButtonID id, InputButton button, ref bool wasDown) => wasDown = Was.Contains(id);
	public override void FilterValue(InputAxisID id, InputAxis axis, ref float value) => Axes.TryGetValue(id, out value);
	public override void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value) => IntAxes.TryGetValue(id, out value);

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
