/*
 * Tests of the input layer, each setting up a manager with scripted or null input, changing the
 * input, then checking what the engine reports. The cases cover events raised by polling, the
 * naming rules that tie keys to button IDs, hotkey matching with and without exclusive modifiers,
 * filters, mouse axes, combined buttons and axes, and repeated presses timed by a clock. Scripted
 * cases set the held keys or axes first and then read state, or call Poll when events or press
 * history matter.
 */
using Ixmeno.Input;
using Ixmeno.Input.Null;
using Ixmeno.Geometry;
using Ixmeno.Timing;
using Xunit;

namespace Ixmeno.Tests.AppArea;

public class InputTests
{
	[Fact]
	public void PollRaisesPressedAndReleasedOnlyWhileSomeoneListens()
	{
		var im = ScriptedInput.Manager(out var input);
		var a = im.Keyboard[Key.ViA];
		var events = new List<string>();
		EventHandler<EventArgs> pressed = (_, _) => events.Add("P"), released = (_, _) => events.Add("R");
		a.Pressed += pressed;
		a.Released += released;
		// Three polls with the key held, held, then up should give one press at the first poll,
		// nothing at the second, and one release at the third.
		foreach (var down in new[] { true, true, false })
		{
			input.Next(down ? [Key.ViA] : []);
			im.Poll();
		}
		// The handlers are removed before the last press, so the expected log stays "P R" with no
		// second "P".
		a.Pressed -= pressed;
		a.Released -= released;
		input.Next(Key.ViA);
		im.Poll();
		Assert.Equal("P R", string.Join(" ", events));
	}

	[Fact]
	public void KeyNamesConvertToTheButtonsOfTheSameName()
	{
		var im = new NullInputManager();
		foreach (var hw in Enum.GetValues<HwKey>())
		{
			// Each HwKey must convert to the Key named "Hw" plus its own name and to the button ID
			// named "HwKey" plus its name, and both paths must reach the same ID.
			Assert.Equal("Hw" + hw, hw.ToKey().ToString());
			Assert.Equal("HwKey" + hw, hw.ToInputButtonID().ToString());
			Assert.Equal(hw.ToInputButtonID(), hw.ToKey().ToInputButtonID());
		}
		foreach (var vi in Enum.GetValues<ViKey>())
		{
			Assert.Equal("Vi" + vi, vi.ToKey().ToString());
			Assert.Equal("ViKey" + vi, vi.ToInputButtonID().ToString());
			Assert.Equal(vi.ToInputButtonID(), vi.ToKey().ToInputButtonID());
		}
		foreach (var mb in Enum.GetValues<MouseButton>())
			Assert.Equal("Mouse" + mb, mb.ToInputButtonID().ToString());

		// Picks every non-indexed InputButton property of Keyboard; each property's name must
		// parse as a Key and give the same instance as the indexer.
		var named = typeof(Keyboard).GetProperties().Where(p => p.PropertyType == typeof(InputButton) && p.GetIndexParameters().Length == 0).ToList();
		foreach (var property in named)
			Assert.Same(im.Keyboard[Enum.Parse<Key>(property.Name)], property.GetValue(im.Keyboard));
		// One button per InputButtonID, and exactly one of each kind of two-dimensional axis.
		Assert.Equal(Enum.GetValues<InputButtonID>().Length, im.AllButtons.Count());
		Assert.Single(im.All2Axises);
		Assert.Single(im.AllInt2Axises);
	}

	/// <summary>
	/// Shift held beside a Control+S hotkey fails only when exclusive is true, and S alone lacks
	/// Control; the fourth row expects Control to be accepted beside a PlatformCmdCtrl hotkey.
	/// </summary>
	[Theory]
	[InlineData("ViControl ViS", "ViControl ViS", true, true)]
	[InlineData("ViControl ViShift ViS", "ViControl ViS", true, false)]
	[InlineData("ViControl ViShift ViS", "ViControl ViS", false, true)]
	[InlineData("ViControl ViPlatformCmdCtrl ViS", "ViPlatformCmdCtrl ViS", true, true)]
	[InlineData("ViS", "ViControl ViS", true, false)]
	public void HotkeysNeedTheirKeysAndNoOtherExclusiveModifier(string held, string hotkey, bool exclusive, bool expected)
	{
		var im = ScriptedInput.Manager(out var input);
		Key[] Keys(string names) => names.Split(' ').Select(Enum.Parse<Key>).ToArray();
		input.Next(Keys(held));
		var keys = Keys(hotkey);

		Assert.Equal(expected, im.Keyboard.HotkeyDown(keys, exclusive));
		Assert.Equal(expected, im.Keyboard.HotkeyPressed(keys, exclusive));
		Assert.Equal(expected, im.Keyboard.CreateHotkey(keys, exclusive).WasPressed);
		// No keys are held after this, so the release matches only when the press did.
		input.Next();
		Assert.Equal(expected, im.Keyboard.HotkeyReleased(keys, exclusive));
	}

	private class HoldA : BaseInputFilter
	{
		/// <summary>
		/// Forces ViKeyA down and every other button up for both the current and the previous read.
		/// </summary>
		protected override void FilterIsDownOrWasDown(InputButtonID id, InputButton button, ref bool down) => down = id == InputButtonID.ViKeyA;
	}

	[Fact]
	public void BaseFilterRoutesBothButtonReadsToOneHook()
	{
		var im = new NullInputManager { InputFilter = new HoldA() };
		// Both reads go through the one hook, so A counts as down now and before, and WasPressed
		// stays false.
		Assert.True(im.Keyboard.ViA.IsDown && im.Keyboard.ViA.WasDown);
		Assert.False(im.Keyboard.ViA.WasPressed || im.Keyboard.HwA.IsDown);
	}

	[Fact]
	public void MouseReadsItsAxesThroughTheFilter()
	{
		var im = ScriptedInput.Manager(out var input);
		input.Mouse = new(10, 20);
		input.Axes[InputAxisID.MouseYVelocity] = 3;
		input.Axes[InputAxisID.MouseWheelVelocity] = -2;
		input.Down.Add(InputButtonID.MouseRight);

		Assert.Equal((10, 20), (im.Mouse.Location.X.Value, im.Mouse.Location.Y.Value));
		Assert.Equal((0f, 3f), (im.Mouse.Velocity.X.Value, im.Mouse.Velocity.Y.Value));
		Assert.Equal(-2f, (float)im.Mouse.WheelVelocity);
		Assert.True(im.Mouse[MouseButton.Right].IsDown && !im.Mouse.LeftButton.IsDown);
	}

	[Theory]
	[InlineData(ButtonCombineMode.All, 2, true)]
	[InlineData(ButtonCombineMode.All, 1, false)]
	[InlineData(ButtonCombineMode.Any, 1, true)]
	[InlineData(ButtonCombineMode.Any, 0, false)]
	[InlineData(ButtonCombineMode.One, 1, true)]
	[InlineData(ButtonCombineMode.One, 2, false)]
	[InlineData(ButtonCombineMode.None, 0, true)]
	[InlineData(ButtonCombineMode.None, 1, false)]
	public void MultiButtonCountsTheButtonsDown(ButtonCombineMode mode, int down, bool expected)
	{
		var im = new NullInputManager();
		// The first `down` of the two buttons start pressed; with mode One, two pressed gives
		// false.
		var buttons = Enumerable.Range(0, 2).Select(i => new SimpleInputButton(im, i < down)).ToArray();
		Assert.Equal(expected, new MultiInputButton(im, mode, buttons).IsDown);
	}

	[Theory]
	[InlineData(AxisCombineMode.Add, 6f)]
	[InlineData(AxisCombineMode.Multiply, 0f)]
	[InlineData(AxisCombineMode.Min, -1f)]
	[InlineData(AxisCombineMode.Max, 4f)]
	[InlineData(AxisCombineMode.FirstNonZero, 3f)]
	public void MultiAxesFoldTheirInputsByMode(AxisCombineMode mode, float expected)
	{
		var im = new NullInputManager();
		// With 3, 0, -1 and 4: Add gives 6, Multiply gives 0 because of the 0, Min -1, Max 4,
		// FirstNonZero 3.
		float[] values = [3, 0, -1, 4];
		var axis = new MultiInputAxis(im, mode, values.Select(v => new SimpleInputAxis(im, v)).ToArray());
		var intAxis = new MultiInputIntAxis(im, mode, values.Select(v => new SimpleInputIntAxis(im, (int)v)).ToArray());
		var pair = new MultiInput2Axis(im, mode, values.Select(v => new SimpleInput2Axis(im, new Vector2(v, -v))).ToArray());
		Assert.Equal(expected, axis.Value);
		Assert.Equal((int)expected, intAxis.Value);
		Assert.Equal(expected, pair.X.Value);
	}

	[Fact]
	public void MultiPressNeedsQuickPressesOnTheSameSpot()
	{
		var im = new NullInputManager();
		var button = new SimpleInputButton(im);
		var mouse = new SimpleInputInt2Axis(im);
		var clock = new Clock();
		var doubleClick = new MultiPressInputButton(im, button, clock, mouse);
		// Advances the clock, moves the mouse, then releases and presses the button over two polls
		// and reads the multi-press state.
		bool Press(float afterSeconds, int x = 0)
		{
			clock.Advance((Time)afterSeconds);
			mouse.Update(new IntVector2(x, 0));
			button.Update(false);
			im.Poll();
			button.Update(true);
			im.Poll();
			return doubleClick.IsDown;
		}

		// Expected: a press 0.2s after the last counts, 0.6s is too slow, and a move from x 0 to 5
		// fails while 5 to 6 passes.
		Assert.False(Press(1));
		Assert.True(Press(0.2f));
		Assert.False(Press(0.6f));
		Assert.False(Press(0.1f, 5));
		Assert.True(Press(0.1f, 6));
		GC.KeepAlive(doubleClick);
	}
}
