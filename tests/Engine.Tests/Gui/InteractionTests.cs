/*
 * Drives widgets through GuiHarness input to check clicks, double clicks, hotkeys and button
 * looks. It also covers field focus, menus, window dragging and resizing, tooltips and click
 * sounds. Each test builds its widgets under a fresh harness, runs frames, and reads the results
 * from event counters or widget state. AddButton wires Clicked to a callback, and ClickCenter
 * clicks the centre of a widget's screen rect.
 */
using Ixmeno.Audio;
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.ToolTips;
using Ixmeno.Input;
using Ixmeno.Tests.Media;
using Xunit;

namespace Ixmeno.Tests.Gui;

[Collection("App")]
public class InteractionTests
{
	static Button AddButton(GuiHarness h, Rect rect, Action onClick)
	{
		var button = new Button { Text = "B", Rect = rect };
		button.Clicked += (_, _) => onClick();
		h.Root.AddChild(button);
		return button;
	}

	static void ClickCenter(GuiHarness h, Widget widget)
	{
		Vector2 center = widget.ScreenRect.Center;
		h.Click(center.X, center.Y);
	}

	/// <summary>
	/// The button spans x 0 to 100, so only a press and release both at 50 give a click. The final
	/// state is Highlighted only when the cursor ends over the button.
	/// </summary>
	[Theory]
	[InlineData(50, 50, 1)]
	[InlineData(50, 300, 0)]
	[InlineData(300, 50, 0)]
	public void AClickIsAPressAndAReleaseBothOverTheButton(float pressX, float releaseX, int clicks)
	{
		using var h = new GuiHarness();
		int clicked = 0;
		Button button = AddButton(h, new Rect(0, 0, 100, 30), () => clicked++);
		h.MouseAt(pressX, 15);
		h.MouseAt(pressX, 15, true);
		h.MouseAt(releaseX, 15, true);
		h.MouseAt(releaseX, 15);
		Assert.Equal(clicks, clicked);
		Assert.Equal(releaseX == 50 ? InputState.Highlighted : InputState.Normal, button.InputStateController.State);
	}

	[Fact]
	public void TwoQuickClicksMakeADoubleClickAndASlowOneDoesNot()
	{
		using var h = new GuiHarness();
		Button button = AddButton(h, new Rect(0, 0, 100, 30), () => { });
		int doubles = 0;
		button.DoubleClicked += (_, _) => doubles++;
		// Two clicks with no waiting make one double click, and after a one-second wait another
		// click adds none.
		h.Click(50, 15);
		h.Click(50, 15);
		Assert.Equal(1, doubles);
		h.Click(50, 15);
		h.Wait(1);
		h.Click(50, 15);
		Assert.Equal(1, doubles);
	}

	[Fact]
	public void TheHotkeyClicksOncePerFrameHoldingRepeatsAndADisabledButtonDoesNothing()
	{
		using var h = new GuiHarness();
		int first = 0, second = 0;
		Button a = AddButton(h, new Rect(0, 0, 100, 30), () => first++);
		Button b = AddButton(h, new Rect(0, 40, 100, 30), () => second++);
		// Both buttons share the Enter hotkey, yet one press must give one click in total.
		a.Hotkey = b.Hotkey = App.Input[InputButtonID.ViKeyEnter];
		h.Frame(InputButtonID.ViKeyEnter);
		h.Frame();
		Assert.Equal(1, first + second);

		// With b's input off, Enter only reaches a and b shows Disabled. Holding Enter one more
		// frame adds no click, but after a 0.35 s wait a held frame and a release bring the total
		// to 3.
		b.SelfInputActive = false;
		a.ClickController.Holdable = true;
		h.Frame(InputButtonID.ViKeyEnter);
		Assert.Equal(InputState.Disabled, b.InputStateController.State);
		Assert.Equal(2, first + second);
		h.Frame(InputButtonID.ViKeyEnter);
		Assert.Equal(2, first + second);
		h.Wait(0.35);
		h.Frame(InputButtonID.ViKeyEnter);
		h.Frame();
		Assert.Equal(3, first + second);
		// 50,55 is inside b, whose rect runs from y 40 to 70, and the disabled b adds no click.
		h.Click(50, 55);
		Assert.Equal(3, first + second);
	}

	[Fact]
	public void ButtonLookFollowsHoverAndPress()
	{
		using var h = new GuiHarness();
		Button button = AddButton(h, new Rect(0, 0, 100, 30), () => { });
		h.Frame();
		// Each input state has its own nine-slice and text renderer, and only the current state's
		// are active.
		Assert.True(button.StateNormalNineSlice.IsActive);
		h.MouseAt(50, 15);
		Assert.True(button.StateHighlightedNineSlice.IsActive && button.StateHighlightedTextRenderer.IsActive);
		Assert.False(button.StateNormalNineSlice.IsActive);
		h.MouseAt(50, 15, true);
		Assert.True(button.StatePressedNineSlice.IsActive);
		Assert.False(button.StateHighlightedNineSlice.IsActive);
	}

	[Fact]
	public void ClickingAFieldFocusesItAndClickingElsewhereDefocusesIt()
	{
		using var h = new GuiHarness();
		var field = new TextEditField(TextEditField.Style.SingleLine) { Rect = new Rect(0, 0, 200, 28) };
		h.Root.AddChild(field);
		var events = new List<string>();
		field.FocusController.Focused += (_, _) => events.Add("focused");
		field.FocusController.Defocused += (_, _) => events.Add("defocused");
		// Hovering the field sets the root's cursor to the field's highlighted cursor, and
		// clicking outside clears it back to null.
		h.MouseAt(50, 14);
		Assert.Same(field.Cursors.HighlightedCursor, h.Root.Cursor);
		h.Click(50, 14);
		Assert.True(field.FocusController.IsFocused);
		h.Click(500, 300);
		Assert.False(field.FocusController.IsFocused);
		Assert.Null(h.Root.Cursor);
		Assert.Equal(["focused", "defocused"], events);
	}

	[Fact]
	public void MenuBarCategoriesOpenMenusWhoseItemsToggleItemsAndSubMenusCloseThemWhenClicked()
	{
		using var h = new GuiHarness();
		var bar = new MenuBar { AnchorRect = AnchorPresets.TopStretch, Height = 24 };
		h.Root.AddChild(bar);
		MenuCategory file = bar.AddCategory("File");
		int opened = 0, recentOpened = 0;
		MenuItem open = file.MenuBox.AddItem("Open", onClicked: (_, _) => opened++);
		MenuToggleItem wrap = file.MenuBox.AddToggleItem(ToggleButton.Style.Check, "Wrap");
		file.MenuBox.AddSeparator();
		MenuSubCategory recent = file.MenuBox.AddSubCategory("Recent");
		MenuItem first = recent.MenuBox.AddItem("a.txt", onClicked: (_, _) => recentOpened++);
		h.Frame();

		// A category's menu box must open directly under it.
		ClickCenter(h, file);
		Assert.True(file.MenuBox.IsActive);
		Assert.Equal(file.ScreenRect.Bottom, file.MenuBox.ScreenRect.Top);
		ClickCenter(h, open);
		h.Frame();
		Assert.Equal(1, opened);
		// Clicking an item and letting one more frame run detaches the menu box from the root.
		Assert.Null(file.MenuBox.Root);

		ClickCenter(h, file);
		ClickCenter(h, wrap);
		Assert.True(wrap.IsSelected);
		ClickCenter(h, file);
		ClickCenter(h, recent);
		Assert.True(recent.MenuBox.IsActive);
		// A sub-category's menu box opens to its right, and clicking an item in it closes both
		// menus.
		Assert.Equal(recent.ScreenRect.Right, recent.MenuBox.ScreenRect.Left);
		ClickCenter(h, first);
		h.Frame();
		Assert.Equal(1, recentOpened);
		Assert.False(recent.MenuBox.IsActive || file.MenuBox.IsActive);

		var menu = new ContextMenu();
		menu.AddItem("Cut");
		// A context menu shown near 300,200 is placed with its top-left there while it fits.
		menu.ShowNear(h.Root, new Vector2(300, 200));
		h.Frame();
		Assert.Equal(new Vector2(300, 200), menu.ScreenRect.Location);
		for(int i = 0; i < 30; i++)
			menu.AddItem("Item " + i);
		h.Frame();
		// With 31 items it no longer fits, so it takes the full height 600 from the top and shows
		// a vertical scroll bar; clicking outside removes it.
		Assert.Equal((0, 600), (menu.ScreenRect.Top, menu.ScreenRect.Height));
		Assert.True(menu.VerticalScrollBar.IsActive);
		h.Click(600, 500);
		Assert.Null(menu.Root);
	}

	[Fact]
	public void WindowsMoveByTheirTitleResizeByTheirEdgesRaiseWhenClickedAndOfferAClose()
	{
		using var h = new GuiHarness();
		var back = new WindowBox { Location = new Vector2(100, 100), TitleText = "Back" };
		var front = new WindowBox { Location = new Vector2(150, 150), TitleText = "Front" };
		h.Root.AddChild(back);
		h.Root.AddChild(front);
		// Dragging back's title from 150,110 to 180,135 moves it by 30,25 from 100,100 to 130,125.
		// Pressing it also raises it to the last child index, in front of front.
		h.MouseAt(150, 110);
		h.MouseAt(150, 110, true);
		h.MouseAt(170, 130, true);
		h.MouseAt(180, 135, true);
		h.MouseAt(180, 135);
		Assert.Equal(new Rect(130, 125, 300, 200), back.ScreenRect);
		Assert.Equal(1, h.Root.RootWidget.Children.IndexOf(back));

		// front's right edge is at 150 + 300 = 450. Dragging from 448 to 498 widens it by 50 to
		// 350, and the 10 upward does not change its top or height.
		h.MouseAt(448, 300);
		h.MouseAt(448, 300, true);
		h.MouseAt(498, 290, true);
		h.MouseAt(498, 290);
		Assert.Equal(new Rect(150, 150, 350, 200), front.ScreenRect);

		int closes = 0;
		front.CloseButton.Clicked += (_, _) => closes++;
		ClickCenter(h, front.CloseButton);
		Assert.Equal(1, closes);
	}

	/// <summary>
	/// A rect provider that also gives tooltip text, so the test can move the source rect directly.
	/// </summary>
	sealed class Source(Rect rect) : SimpleRectProvider(rect), IToolTipSource
	{
		public string ToolTipText => "tip";
	}

	[Fact]
	public void ATooltipShowsAfterItsDelayBesideTheSourceOrMirroredNearTheEdge()
	{
		using var h = new GuiHarness();
		var tip = new ToolTipLabel();
		h.Root.AddDropTarget(tip);
		// The source spans x 100 to 150 and y 100 to 120.
		var source = new Source(new Rect(100, 100, 50, 20));
		tip.SetToolTipSource(source);
		h.Frame();
		Assert.False(tip.IsActive);
		// The tip stays hidden until the clock has moved past its delay.
		h.Wait(0.6);
		h.Frame();
		Assert.True(tip.IsActive);
		Assert.Equal("tip", tip.Text);
		// The tip sits 5 to the right of the source's right edge at 150, level with its top.
		Assert.Equal(new Vector2(155, 100), tip.ScreenRect.Location);
		source.ScreenRect = new Rect(740, 100, 50, 20);
		h.Frame();
		// With the source at 740 to 790 there is no room on the right, so the tip mirrors to the
		// left, its right edge 5 short of the source at 735.
		Assert.Equal(735, tip.ScreenRect.Right);
		tip.ClearToolTipSource(source);
		Assert.False(tip.IsActive);
	}

	[Fact]
	public void AClickSoundPlaysInTheRootsAudioGroup()
	{
		using var h = new GuiHarness();
		// The sound comes from a WAV file written by the sound stream tests' helper.
		var wav = File.OpenRead(SoundStreamTests.WriteWav(1, 8000, 8000));
		Sound sound = App.Audio.Sounds.Create(new WavSoundStream(wav, true), true)!;
		h.Root.DefaultAudioGroup = App.Audio.CreateAudioGroup("gui", App.Audio.DefaultAudioGroup);
		Button button = AddButton(h, new Rect(0, 0, 100, 30), () => { });
		button.ClickAudio.TriggeredSound = new SoundEffect(sound);
		h.Click(50, 15);
		// The click must start exactly one instance, in the audio group given to the root.
		Assert.Single(h.Root.DefaultAudioGroup.Instances);
	}
}
