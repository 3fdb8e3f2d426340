/*
 * Tests that build widget trees under the harness root, run a frame to lay them out, then click at
 * widget centres and check selection, visible pages, tree expansion and screen rects. Later tests
 * need no clicks: they copy a button's settings from a prototype, bind a box's children to a list
 * data source, and write a label and a layout preset to object text and read them back. Positions
 * and sizes come from each widget's ScreenRect, so every click follows a frame. Being in the "App"
 * collection, these tests never run in parallel with other tests of that collection.
 */
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.DataBinding;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Xunit;

namespace Ixmeno.Tests.Gui;

[Collection("App")]
public class WidgetTests
{
	/// <summary>
	/// Reads ScreenRect, which only holds the laid-out position once the harness has run a frame.
	/// </summary>
	static void ClickCenter(GuiHarness h, Widget widget)
	{
		Vector2 center = widget.ScreenRect.Center;
		h.Click(center.X, center.Y);
	}

	[Fact]
	public void AListBoxKeepsOneItemSelected()
	{
		using var h = new GuiHarness();
		var list = new ListBox { Rect = new Rect(0, 0, 200, 200) };
		ListItem[] items = [new ListItem { Text = "a" }, new ListItem { Text = "b" }];
		foreach(ListItem item in items)
			list.AddChild(item);
		h.Root.AddChild(list);
		h.Frame();
		// The second item sits right under the first: x 1 and width 198 are the list's 200 less a
		// 1-pixel border on each side, and y 29 is that border plus the first item's 28.
		Assert.Equal(new Rect(1, 29, 198, 28), items[1].ScreenRect);
		ClickCenter(h, items[1]);
		Assert.Same(items[1], list.SelectedWidget);
		ClickCenter(h, items[0]);
		// A second click on the selected item keeps it selected rather than clearing it.
		ClickCenter(h, items[0]);
		Assert.Same(items[0], list.SelectedWidget);
		Assert.False(items[1].IsSelected);
		// Clearing SelectedWidget also clears the flag on the item that was selected.
		list.SelectedWidget = null;
		Assert.False(items[0].IsSelected);
	}

	[Fact]
	public void ATabBoxShowsTheFirstPageAndThePageOfTheClickedTabOnly()
	{
		using var h = new GuiHarness();
		var tabs = new TabBox { Rect = new Rect(0, 0, 300, 200) };
		var pages = new[] { new ScrollBox { AnchorRect = AnchorPresets.Fill }, new ScrollBox { AnchorRect = AnchorPresets.Fill } };
		tabs.AddTab("One", pages[0]);
		// This overload also returns the tab's header item, which the test clicks to switch pages.
		tabs.AddTab("Two", pages[1], out ListItem second);
		h.Root.AddChild(tabs);
		h.Frame();
		// With no click yet, only the first tab's page is active.
		Assert.True(pages[0].IsActive);
		Assert.False(pages[1].IsActive);
		ClickCenter(h, second);
		Assert.False(pages[0].IsActive);
		Assert.True(pages[1].IsActive);
	}

	[Fact]
	public void ATreeItemShowsItsChildrenIndentedBelowWhileExpanded()
	{
		using var h = new GuiHarness();
		var box = new LayoutBox { AnchorRect = AnchorPresets.Fill };
		box.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
		var tree = new TreeItem { Text = "root" };
		var child = new TreeItem { Text = "child" };
		tree.AddChild(child);
		box.AddChild(tree);
		h.Root.AddChild(box);
		h.Frame();
		// The item box is 28 high inside the nine-slice's borders of 1.
		Assert.Equal(30, tree.ScreenRect.Height);
		Assert.False(child.IsActive);
		ClickCenter(h, tree.ShowToggle);
		h.Frame();
		// Expanded, the item's height is its own 30 plus the child's 30.
		Assert.Equal(60, tree.ScreenRect.Height);
		Assert.Equal(new Rect(16, 30, 782, 30), child.ScreenRect);
		// The click targets the child's Item row, not the whole child.
		ClickCenter(h, child.Item);
		Assert.True(child.IsSelected);
		ClickCenter(h, tree.ShowToggle);
		h.Frame();
		Assert.Equal(30, tree.ScreenRect.Height);
	}

	[Fact]
	public void ACopyTakesThePrototypesSettingsButFollowsItsOwnState()
	{
		using var h = new GuiHarness();
		var prototype = new Button { Rect = new Rect(0, 0, 100, 30) };
		prototype.StateNormalTextRenderer.FontSize = 30;
		prototype.ClickController.Holdable = true;
		h.Root.AddChild(prototype);
		// Hovering the prototype moves it out of the normal state, so its normal nine-slice goes
		// inactive.
		h.MouseAt(50, 15);
		Assert.False(prototype.StateNormalNineSlice.SelfActive);

		// The copy takes settings and Rect from the prototype but starts in its own normal state,
		// not the prototype's hovered one.
		var copy = new Button(prototype);
		Assert.Equal(30, copy.StateNormalTextRenderer.FontSize);
		Assert.True(copy.ClickController.Holdable);
		Assert.Equal(new Rect(0, 0, 100, 30), copy.Rect);
		Assert.True(copy.StateNormalNineSlice.SelfActive);
		Assert.False(copy.StateHighlightedNineSlice.SelfActive);

		var plain = new Button();
		// A button built without a prototype takes its settings from Button.Default.
		Assert.Equal(Button.Default.StateNormalTextRenderer.FontSize, plain.StateNormalTextRenderer.FontSize);
		Assert.Equal(Button.Default.ClickController.DoubleClickMaxInterval, plain.ClickController.DoubleClickMaxInterval);
		// The cast picks the Button overload of CopySettingsFrom; the null-forgiving operator only
		// silences the nullable warning.
		Assert.Throws<ArgumentNullException>(() => plain.CopySettingsFrom((Button)null!));
	}

	[Fact]
	public void BoundChildrenFollowTheDataSource()
	{
		var source = new ListDataSource<string> { "a", "b" };
		var box = new LayoutBox();
		string Texts() => string.Join(",", box.Children.Select(w => ((Label)w).Text));
		// The factory makes a label for each inserted item; the updater runs when an item is
		// replaced in place and adds "!" so an update can be told from a rebuild.
		DataBinder<Widget, string> binder = box.Children.BindToData((IDataSource<string>)source, s => new Label { Text = s }, (w, s) => ((Label)w).Text = s + "!");
		Assert.Equal("a,b", Texts());
		source.Add("c");
		source.Insert(0, "z");
		source.RemoveAt(1);
		// Traced: a,b, then a,b,c, then z,a,b,c, and removing index 1 gives z,b,c.
		Assert.Equal("z,b,c", Texts());
		source[1] = "y";
		// Replacing index 1 goes through the updater, so the existing label shows "y!".
		Assert.Equal("z,y!,c", Texts());
		source.Clear();
		Assert.Empty(box.Children);

		// After disposal, changes to the source no longer reach the box's children.
		binder.Dispose();
		source.Add("x");
		Assert.Empty(box.Children);
	}

	[Fact]
	public void WidgetSettingsAndNamedPresetsRoundTripThroughObjectText()
	{
		var label = new Label { Text = "t", AnchorRect = AnchorPresets.BottomStretch, Rect = new Rect(3, 4, 5, 6) };
		var file = new OTFileNode();
		App.ObjectTextSerializer.Write(file, label);
		App.ObjectTextSerializer.WriteToPath(file, "Layout", LayoutAlgorithms.TileTopRightVerticalWrap, typeof(ILayoutAlgorithm));
		string text = OTWriter.WriteFile(file);
		// Named presets are written by name rather than by their fields.
		Assert.Contains("AnchorRect = BottomStretch", text);
		Assert.Contains("Layout = TileTopRightVerticalWrap", text);

		OTFileNode parsed = OTFileNode.Parse(text);
		var back = new Label();
		App.ObjectTextSerializer.ReadContent(parsed, back);
		Assert.Equal(("t", AnchorPresets.BottomStretch, new Rect(3, 4, 5, 6)), (back.Text, back.AnchorRect, back.Rect));
		Assert.Same(LayoutAlgorithms.TileTopRightVerticalWrap, App.ObjectTextSerializer.Read<ILayoutAlgorithm>(parsed["Layout"]!));
		// A preset name that does not exist fails with a DeserializeException or a type derived
		// from it.
		Assert.ThrowsAny<DeserializeException>(() => App.ObjectTextSerializer.Read<ILayoutAlgorithm>(OTFileNode.Parse("Layout = Diagonal")["Layout"]!));
	}
}
