/*
 * Drives a GuiRoot through GuiHarness to check mouse dispatch over overlapping widgets, and
 * switching a box or its input off. It also covers drop targets, UI scale and one-time callbacks.
 * Each test builds a harness in a using block, so App's director and input are restored
 * afterwards. The class is in the App collection because the harness swaps that shared state.
 * Recorder logs the mouse calls it gets into a list each test compares against.
 */
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Input;
using Xunit;

namespace Ixmeno.Tests.Gui;

[Collection("App")]
public class GuiRootTests
{
	/// <summary>
	/// Notes the mouse calls it gets, and takes the mouse when Take is set.
	/// </summary>
	sealed class Recorder(List<string> calls, string name, bool take = false) : WidgetComponent
	{
		/// <summary>
		/// Returning take tells the root whether this widget took the mouse.
		/// </summary>
		protected internal override bool OnMouseEntered(ref bool childReacted)
		{
			calls.Add(name + " entered");
			return take;
		}

		protected internal override bool OnMouseStayed(ref bool childReacted)
		{
			calls.Add(name + " stayed");
			return take;
		}

		protected internal override void OnMouseLeft() => calls.Add(name + " left");
	}

	static Widget AddWidget(GuiHarness h, Rect rect, Recorder recorder)
	{
		var widget = new Widget { Rect = rect };
		widget.Components.Add(recorder);
		h.Root.AddChild(widget);
		return widget;
	}

	[Fact]
	public void TheMouseGoesFrontToBackWithEnteredStayedAndLeftAndATakerHidesWhatIsBehind()
	{
		using var h = new GuiHarness();
		var calls = new List<string>();
		Widget back = AddWidget(h, new Rect(0, 0, 100, 100), new Recorder(calls, "back"));
		Widget front = AddWidget(h, new Rect(50, 0, 100, 100), new Recorder(calls, "front", take: true));
		// At 25,50 only back is under the cursor: it enters, then stays. At 75,50 front, added
		// later and so in front, enters and takes the mouse, and back gets left even though the
		// cursor is still inside it.
		h.MouseAt(25, 50);
		h.MouseAt(25, 50);
		h.MouseAt(75, 50);
		h.MouseAt(300, 300);
		Assert.Equal(["back entered", "back stayed", "front entered", "back left", "front left"], calls);
		// Reacted is false after the cursor moves to empty space, and true again once it is back
		// over the taker.
		Assert.False(h.Root.Reacted);

		h.MouseAt(75, 50);
		Assert.True(h.Root.Reacted);
		// Widgets under a point come front to back, ending with the root widget, and the condition
		// drops those it rejects.
		Assert.Equal([front, back, h.Root.RootWidget], h.Root.GetWidgetsUnderPoint(new Vector2(75, 50)));
		Assert.Equal([front], h.Root.GetWidgetsUnderPoint(new Vector2(75, 50), condition: w => w != h.Root.RootWidget && w != back));
	}

	[Fact]
	public void SwitchingABoxOrItsInputOffReachesItsChildren()
	{
		using var h = new GuiHarness();
		var box = new SimpleBox { Rect = new Rect(0, 0, 300, 300) };
		var button = new Button { Rect = new Rect(10, 10, 100, 30) };
		var events = new List<string>();
		button.Clicked += (_, _) => events.Add("click");
		button.Activated += (_, _) => events.Add("on");
		button.Deactivated += (_, _) => events.Add("off");
		button.InputActivated += (_, _) => events.Add("input on");
		button.InputDeactivated += (_, _) => events.Add("input off");
		box.AddChild(button);
		h.Root.AddChild(box);
		box.SelfInputActive = false;
		h.Click(50, 25);
		// With the box's input off, the button stays active but its input state is Disabled and
		// the click adds no event.
		Assert.True(button.IsActive);
		Assert.Equal(InputState.Disabled, button.InputStateController.State);
		box.SelfInputActive = true;
		box.SelfActive = false;
		// Switching the box off also stops rendering: the button reports it is not rendering and
		// the box's render node is disabled.
		Assert.False(button.IsRenderingActive);
		Assert.False(box.GetRenderNode().IsEnabled);
		box.SelfActive = true;
		h.Click(50, 25);
		// Trace: adding to the root gives on and input on. Input off gives input off, and input
		// back on gives input on. The box off gives input off then off, and the box on gives on
		// then input on. The last click gives click.
		Assert.Equal(["on", "input on", "input off", "input on", "input off", "off", "on", "input on", "click"], events);
	}

	[Fact]
	public void ADropTargetIsAboveTheTreeAndTakesTheMouseFirst()
	{
		using var h = new GuiHarness();
		var button = new Button { Rect = new Rect(0, 0, 100, 100) };
		h.Root.AddChild(button);
		var target = new StaticWidget { Rect = new Rect(50, 0, 100, 100) };
		h.Root.AddDropTarget(target);
		// The drop target covers the button at 75,50 and takes the mouse first, so the button
		// stays Normal instead of Highlighted.
		h.MouseAt(75, 50);
		Assert.Equal(InputState.Normal, button.InputStateController.State);
		Assert.Same(target, h.Root.GetWidgetsUnderPoint(new Vector2(75, 50)).First());
		// Adding the same drop target twice throws, and removing it succeeds once and then returns
		// false.
		Assert.Throws<InvalidOperationException>(() => h.Root.AddDropTarget(target));

		Assert.True(h.Root.RemoveDropTarget(target));
		Assert.False(h.Root.RemoveDropTarget(target));
		h.MouseAt(75, 50);
		Assert.Equal(InputState.Highlighted, button.InputStateController.State);
	}

	[Fact]
	public void TheUIScaleDividesTheBoundsAndTheMouseIntoUIUnits()
	{
		using var h = new GuiHarness();
		// Scale 2 turns the 800x600 bounds into 400x300 UI units and pixel 200,100 into 100,50.
		// TransformToPixels goes back, doubling 1,2,3,4 into 2,4,6,8.
		h.Root.OverrideUIScale = 2;
		h.MouseAt(200, 100);
		Assert.Equal(new Rect(0, 0, 400, 300), h.Root.RootWidget.ScreenRect);
		Assert.Equal(new Vector2(100, 50), h.Root.UIMouseLocation);
		Assert.Equal(new Rect(2, 4, 6, 8), h.Root.TransformToPixels(new Rect(1, 2, 3, 4)));
		// A scale of zero is rejected.
		Assert.Throws<ArgumentOutOfRangeException>(() => h.Root.OverrideUIScale = 0);

		// Clearing the override restores the unscaled bounds after one frame.
		h.Root.OverrideUIScale = null;
		h.Frame();
		Assert.Equal(new Rect(0, 0, 800, 600), h.Root.RootWidget.ScreenRect);
	}

	[Fact]
	public void OneTimeCallbacksRunOnceInCallOrderBeforeTheirPass()
	{
		using var h = new GuiHarness();
		var calls = new List<string>();
		// The second argument orders the calls, and a callback given none runs as 0. A callback
		// added by another callback still takes its place, so queued 4 runs before input 5, and
		// the draw callback comes last. Two frames run, yet each entry appears once.
		h.Root.AddOneTimePreInputCallback(_ => calls.Add("input 5"), 5);
		h.Root.AddOneTimePreInputCallback(_ => calls.Add("input 0"));
		h.Root.AddOneTimePreInputOrDrawCallback(_ =>
		{
			calls.Add("either 3");
			h.Root.AddOneTimePreInputCallback(_ => calls.Add("queued 4"), 4);
		}, 3);
		h.Root.AddOneTimePreDrawCallback(_ => calls.Add("draw"));
		h.Frame();
		h.Frame();
		Assert.Equal(["input 0", "either 3", "queued 4", "input 5", "draw"], calls);
		Assert.Throws<ArgumentNullException>(() => h.Root.AddOneTimePreDrawCallback(null!));
	}
}
