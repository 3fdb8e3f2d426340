/*
 * Checks where layout boxes put their children and how big they make them. The covered layouts are
 * stacking, docking, tiling and centring, auto height, child masks, progress fill and scroll
 * boxes. Most tests fill the root with a LayoutBox through AddBox and add plain widgets of given
 * sizes through AddRows. After a frame the tests compare screen rects, working from the box's
 * client rect of 1,1,798,598.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Input;
using Xunit;

namespace Ixmeno.Tests.Gui;

[Collection("App")]
public class LayoutTests
{
	/// <summary>
	/// A box filling the root (its client rect is 1,1,798,598: the nine-slice borders are 1) laid
	/// out by the algorithm.
	/// </summary>
	static LayoutBox AddBox(GuiHarness h, ILayoutAlgorithm algorithm)
	{
		var box = new LayoutBox { AnchorRect = AnchorPresets.Fill };
		box.Children.LayoutAlgorithm = algorithm;
		h.Root.AddChild(box);
		return box;
	}

	static Widget[] AddRows(LayoutBox box, params Vector2[] sizes)
	{
		// Rows get only a size; the box's algorithm decides their position and, when stretching,
		// their width.
		var rows = sizes.Select(size => new Widget { Size = size }).ToArray();
		foreach(Widget row in rows)
			box.AddChild(row);
		return rows;
	}

	[Fact]
	public void GuiRootMakesTheRootWidgetFillItsBoundsActiveAndInputActive()
	{
		using var h = new GuiHarness();
		h.Frame();
		Widget root = h.Root.RootWidget;
		Assert.Equal(new Rect(0, 0, 800, 600), root.ScreenRect);
		Assert.True(root.IsActive);
		Assert.True(root.IsInputActive);
	}

	[Fact]
	public void StretchTopToBottomStacksRowsWithPaddingAndAHiddenRowLeavesNoGap()
	{
		using var h = new GuiHarness();
		LayoutBox box = AddBox(h, LayoutAlgorithms.StretchTopToBottom);
		box.Children.WidgetPadding = new Vector2(0, 4);
		Widget[] rows = AddRows(box, new(10, 20), new(10, 30), new(10, 20));
		// With 4 padding the rows land at y 1, 1 + 20 + 4 = 25 and 25 + 30 + 4 = 59, each
		// stretched to width 798.
		h.Frame();
		Assert.Equal(new Rect(1, 1, 798, 20), rows[0].ScreenRect);
		Assert.Equal(new Rect(1, 25, 798, 30), rows[1].ScreenRect);
		Assert.Equal(new Rect(1, 59, 798, 20), rows[2].ScreenRect);

		rows[1].SelfActive = false;
		h.Frame();
		// A row that is switched off takes no room, so the third row moves up to 25.
		Assert.Equal(new Rect(1, 25, 798, 20), rows[2].ScreenRect);
	}

	[Fact]
	public void DockedChildrenTakeTheirEdgesAndLeaveTheRestToTheLayoutChildren()
	{
		using var h = new GuiHarness();
		var box = new LayoutBox { AnchorRect = AnchorPresets.Fill };
		var top = new Widget { DockMode = DockMode.Top, Height = 30 };
		var left = new Widget { DockMode = DockMode.Left, Width = 50 };
		var right = new Widget { DockMode = DockMode.Right, Width = 40 };
		var content = new Widget { AnchorRect = AnchorPresets.Fill };
		box.DockedChildren.Add(top);
		box.DockedChildren.Add(left);
		box.DockedChildren.Add(right);
		box.AddChild(content);
		h.Root.AddChild(box);
		// Docked children take edges in order. top takes 30 of the full width, and left and right
		// share the remaining 568 height, right starting at 799 - 40 = 759. content gets what is
		// left, 51 to 759, width 708.
		h.Frame();
		Assert.Equal(new Rect(1, 1, 798, 30), top.ScreenRect);
		Assert.Equal(new Rect(1, 31, 50, 568), left.ScreenRect);
		Assert.Equal(new Rect(759, 31, 40, 568), right.ScreenRect);
		Assert.Equal(new Rect(51, 31, 708, 568), content.ScreenRect);
	}

	[Fact]
	public void TileWrapsARowThatRunsOutOfRoomAndCenterCentresTheRow()
	{
		using var h = new GuiHarness();
		LayoutBox tiles = AddBox(h, LayoutAlgorithms.TileTopLeftHorizontalWrap);
		Widget[] tiled = AddRows(tiles, new(300, 20), new(300, 30), new(300, 20));
		// Two 300-wide tiles fit in 798, but the third wraps to y 1 + 30, below the tallest tile
		// of the first row.
		h.Frame();
		Assert.Equal(new Rect(301, 1, 300, 30), tiled[1].ScreenRect);
		Assert.Equal(new Rect(1, 31, 300, 20), tiled[2].ScreenRect);

		tiles.SelfActive = false;
		LayoutBox centred = AddBox(h, LayoutAlgorithms.CenterMiddleByRow);
		Widget[] row = AddRows(centred, new(100, 20), new(100, 40));
		h.Frame();
		// The 200-wide row is centred on x 400, starting at 300. Each widget is centred on y 300,
		// so heights 20 and 40 start at 290 and 280.
		Assert.Equal(new Rect(300, 290, 100, 20), row[0].ScreenRect);
		Assert.Equal(new Rect(400, 280, 100, 40), row[1].ScreenRect);
	}

	[Fact]
	public void ARowOfADockedLabelAndAFieldIsAsTallAsTheField()
	{
		using var h = new GuiHarness();
		var row = new LayoutBox();
		row.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		row.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
		var label = new Label { Text = "Name", DockMode = DockMode.Left, Width = 100 };
		label.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		row.DockedChildren.Add(label);
		row.AddChild(new TextEditField(TextEditField.Style.SingleLine));
		AddBox(h, LayoutAlgorithms.StretchTopToBottom).AddChild(row);
		// The row auto-sizes its height to the taller of its docked label and its field.
		h.Frame();
		// The label's one line is 16 high; the field 28; the borders 1 and 1.
		Assert.Equal(30, row.ScreenRect.Height);
	}

	[Fact]
	public void ALayoutChildrenWidthChangeRaisesTheBoxsDesiredWidthChangeOnce()
	{
		// Once, not once per axis: nested boxes would multiply the repeats level by level.
		var box = new LayoutBox();
		int raised = 0;
		box.AutoSize.DesiredScreenWidthPotentiallyChanged += (_, _) => raised++;
		// No frame is needed: the event fires when the padding is set.
		box.Children.WidgetPadding = new Vector2(3, 3);
		Assert.Equal(1, raised);
	}

	[Fact]
	public void AnActiveChildMaskClipsTheChildrenToTheBox()
	{
		using var h = new GuiHarness();
		var box = new LayoutBox { Rect = new Rect(10, 20, 100, 50) };
		h.Root.AddChild(box);
		h.Frame();
		// The mask is the inner render node named IMask under the box's render node.
		InternalNode mask = ((InternalNode)box.GetRenderNode()).GetChildren().OfType<InternalNode>().First(node => node.Name == "IMask");
		Assert.Null(mask.Clipper);
		box.ChildMask.SelfActive = true;
		// Switching the mask on clips to the box's rect, and a later width change updates the clip
		// right away.
		Assert.Equal(new Rect(10, 20, 100, 50), mask.Clipper);
		box.Width = 60;
		Assert.Equal(new Rect(10, 20, 60, 50), mask.Clipper);
	}

	[Fact]
	public void ProgressBarFillsInProportionToItsValue()
	{
		using var h = new GuiHarness();
		var bar = new ProgressBar { Rect = new Rect(0, 0, 202, 20), EmptyValue = 10, FullValue = 20, Value = 15 };
		h.Root.AddChild(bar);
		h.Frame();
		// 202 wide minus borders of 1 leaves 200 inside; 15 is halfway from 10 to 20, so the fill
		// is 100 wide.
		Assert.Equal(new Rect(1, 1, 100, 18), bar.Fill.ScreenRect);
		bar.Value = 25;
		// A value past FullValue fills only the full 200.
		Assert.Equal(200, bar.Fill.ScreenRect.Width);
	}

	[Fact]
	public void ScrollBoxShowsOnlyTheNeededBarAndScrollsItsChildrenWhichStillGetTheMouse()
	{
		using var h = new GuiHarness();
		var box = new ScrollBox { Rect = new Rect(0, 0, 200, 100) };
		box.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
		box.ScrollWheelController.EnableSmoothScrolling = false;
		var buttons = Enumerable.Range(0, 6).Select(i => new Button { Text = "B" + i, Height = 30 }).ToArray();
		foreach(Button button in buttons)
			box.AddChild(button);
		h.Root.AddChild(box);
		h.Frame();
		Assert.True(box.VerticalScrollBar.IsActive);
		Assert.False(box.HorizontalScrollBar.IsActive);
		// Six 30-high buttons make 180 of content in a client height of 98, so the vertical bar's
		// maximum is 180 - 98 = 82. Buttons are 198 - 16 = 182 wide, and the second starts at 1 +
		// 30 = 31.
		Assert.Equal(82, box.VerticalScrollBar.MaxValue);
		Assert.Equal(new Rect(1, 31, 182, 30), buttons[1].ScreenRect);

		box.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Always;
		h.Frame();
		// Forcing the horizontal bar puts it along the bottom at y 83, and the vertical bar
		// shrinks to height 82.
		Assert.Equal(new Rect(1, 83, 198, 16), box.HorizontalScrollBar.ScreenRect);
		Assert.Equal(new Rect(183, 1, 16, 82), box.VerticalScrollBar.ScreenRect);

		box.VerticalScrollBar.Value = 20;
		// Scrolling by 20 moves the second button from 31 to 11.
		Assert.Equal(11, buttons[1].ScreenRect.Y);

		h.MouseAt(50, 40);
		// At y 40 the cursor is over the scrolled second button, which spans 11 to 41, and that
		// button gets the highlight.
		Assert.Equal(Ixmeno.Gui.Components.Input.InputState.Highlighted, buttons[1].InputStateController.State);
		h.Input.Axes[InputAxisID.MouseWheelVelocity] = -1;
		h.Frame();
		h.Input.Axes[InputAxisID.MouseWheelVelocity] = 0;
		// With smooth scrolling off, one frame of wheel -1 jumps the value from 20 to 68, a step
		// of 48.
		Assert.Equal(68, box.VerticalScrollBar.Value);
	}
}
