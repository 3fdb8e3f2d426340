/*
 * Tests the immediate-mode GUI, where a callback run by a QuickWidgetManager declares widgets each
 * frame and the manager maps them to retained widgets. The tests check reuse in declaration order,
 * new widgets for changed modifiers, docking, button results by phase, scroll bar arrows, context
 * menus, named variables and number fields. Host puts the manager on a box over the harness root,
 * and Texts reads label texts in order.
 */
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.Components;
using Ixmeno.Input;
using Xunit;
using static Ixmeno.Gui.Quick.QuickWidgetModifiers;

namespace Ixmeno.Tests.Quick;

[Collection("App")]
public class QuickGuiTests
{
	/// <summary>
	/// A box filling the harness's root, run by a QuickWidgetManager with the callback.
	/// </summary>
	private static LayoutBox Host(QuickHarness h, QuickGuiCallback callback)
	{
		// Fills the root and stacks the declared widgets from top to bottom.
		var host = new LayoutBox { AnchorRect = AnchorPresets.Fill };
		host.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
		host.Components.Add(new QuickWidgetManager(callback, host));
		h.Root.AddChild(host);
		return host;
	}

	private static string[] Texts(IEnumerable<Widget> widgets) => widgets.OfType<Label>().Select(l => l.Text).ToArray();

	[Fact]
	public void WidgetsAreReusedInOrderAndForEqualModifiersDroppedWhenNotDeclaredAndDockedApart()
	{
		using var h = new QuickHarness();
		var names = new List<string> { "a", "c" };
		float width = 50;
		var host = Host(h, gui =>
		{
			foreach (var name in names)
				gui.Label(name);
			gui.Label("side", Dock(DockMode.Left), Width(width));
		});
		h.Frame();
		// Widgets after the first frame; an unchanged declaration must give the same instances.
		var first = host.Children.Concat(host.DockedChildren).ToArray();
		h.Frame();
		Assert.Equal(first, host.Children.Concat(host.DockedChildren).ToArray());
		Assert.Equal(["a", "c"], Texts(host.Children));
		Assert.Equal(["side"], Texts(host.DockedChildren));

		// After inserting "b", "a" keeps its widget.
		names.Insert(1, "b");
		h.Frame();
		Assert.Equal(["a", "b", "c"], Texts(host.Children));
		Assert.Same(first[0], host.Children[0]);

		names.Remove("a");
		width = 60;
		h.Frame();
		Assert.Equal(["b", "c"], Texts(host.Children));
		// A modifier with another argument makes a new widget.
		Assert.NotSame(first[^1], Assert.Single(host.DockedChildren));
		Assert.Equal(60, host.DockedChildren[0].Width);
	}

	[Fact]
	public void ButtonIsTrueOnlyInTheFrameOfItsClickAndScrollBarArrowsMoveTheValue()
	{
		using var h = new QuickHarness();
		var clicks = new List<bool>();
		float value = 5;
		var host = Host(h, gui =>
		{
			bool clicked = gui.Button("go");
			// The callback runs in more than one phase per frame; only the Output phase's result
			// is recorded.
			if (((IQuickGui)gui).Phase == QuickGuiPhase.Output)
				clicks.Add(clicked);
			gui.HorizontalScrollBar(ref value, MinValue(0), MaxValue(10), IncrementAmount(2));
		});
		h.Frame();
		clicks.Clear();
		h.Click(host.Children.OfType<Button>().Single());
		// Click runs three frames (move, press, release), and the button is true only in the
		// third.
		Assert.Equal([false, false, true], clicks);
		h.Frame();
		Assert.False(clicks[^1]);

		h.Click(host.Children.OfType<ScrollBar>().Single().IncrementButton);
		// One increment of 2 takes the value from 5 to 7.
		Assert.Equal(7, value);
	}

	[Fact]
	public void RightClickOpensTheContextMenuOfAWidgetAndItsToggleItemFlipsAVariable()
	{
		using var h = new QuickHarness();
		var host = Host(h, gui =>
		{
			var on = gui.GetVariable<bool>("on");
			ContextMenuRef menu;
			using (gui.ContextMenu(out menu))
			{
				if (gui.MenuToggleItem(ToggleButton.Style.Check, "On", on))
					on.Value = !on.Value;
			}
			// Giving the region the menu opens it when any widget in the region is right-clicked.
			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, menu))
				gui.Label(on.Value ? "yes" : "no");
		});
		h.Frame();
		var region = host.Children.OfType<LayoutBox>().Single();
		h.Click(region.Children[0], InputButtonID.MouseRight);
		// The menu opens with its top left corner at the cursor.
		var item = h.Root.GetWidgetsUnderPoint(h.Input.Mouse + new Vector2(10, 5)).OfType<MenuToggleItem>().Single();
		Assert.False(item.IsSelected);
		h.Click(item);
		h.Frame();
		Assert.Equal(["yes"], Texts(region.Children));
		Assert.True(item.IsSelected);
	}

	[Fact]
	public void VariablesLastAcrossFramesAndANameUsedWithAnotherTypeStartsOver()
	{
		using var h = new QuickHarness();
		int frame = 0, inits = 0;
		var seen = new List<object>();
		Host(h, gui =>
		{
			// Skips the Output phase so that each frame is counted once.
			if (((IQuickGui)gui).Phase == QuickGuiPhase.Output)
				return;
			if (++frame == 1)
				gui.SetVariable("n", 3);
			seen.Add(gui.GetVariable<int>("n").Value);
			seen.Add(gui.GetVariable("made", () => ++inits).Value);
			if (frame == 2)
				seen.Add(gui.GetVariable("n", "text").Value);
		});
		h.Frame();
		h.Frame();
		// Frame 1 sets n to 3 and runs the initializer once, giving 1; frame 2 keeps both values
		// without running it again; asking for n as a string starts it over at "text".
		Assert.Equal([3, 1, 3, 1, "text"], seen);
	}

	[Fact]
	public void NumberFieldCommitsOnDefocusAndKeepsTheValueForTextThatDoesNotParse()
	{
		using var h = new QuickHarness();
		int value = 5;
		var host = Host(h, gui => gui.Int32EditField(ref value, Width(100)));
		h.Frame();
		var field = host.Children.OfType<TextEditField>().Single();
		h.Click(field);
		Assert.True(field.FocusController.IsFocused);
		field.Text = "42";
		// While the field has focus, typed text does not reach the value.
		h.Frame();
		Assert.Equal(5, value);
		Assert.Equal("42", field.Text);

		h.Click(h.Root.RootWidget);
		Assert.False(field.FocusController.IsFocused);
		Assert.Equal(42, value);

		h.Click(field);
		// Empty text doesn't parse, so the value stays 42 and the field shows 42 again.
		field.Text = "";
		h.Click(h.Root.RootWidget);
		h.Frame();
		Assert.Equal(42, value);
		Assert.Equal("42", field.Text);
	}
}
