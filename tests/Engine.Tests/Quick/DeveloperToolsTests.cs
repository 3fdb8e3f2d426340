// The profiler's calls are [Conditional("PROFILER")]: defined here, this file's calls are compiled in.
#define PROFILER
using Ixmeno.Developer;
using Ixmeno.Developer.Profiling;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.Components;
using Ixmeno.Input;
using Xunit;

namespace Ixmeno.Tests.Quick;

/// <summary>
/// Tests in one xUnit collection don't run in parallel, and these share App.Dev and App.Input with
/// the other App tests.
/// </summary>
[Collection("App")]
public class DeveloperToolsTests
{
	/// <summary>
	/// Enumerated anew on each use, so windows opened since the last call are included.
	/// </summary>
	private static IEnumerable<Widget> DevWidgets => QuickHarness.All(App.Dev.RootWidget);

	/// <summary>
	/// The limit is kept between 1 and int.MaxValue, though the field takes any uint.
	/// </summary>
	[Theory]
	[InlineData("0", 1)]
	[InlineData("3000000000", int.MaxValue)]
	public void DebugMenusJoinTheMenuBarAndTheCommandHistoryLimitIsClamped(string typed, int limit)
	{
		var console = DevWidgets.OfType<ScriptConsole>().Single();
		int hits = 0;
		// Adds a Debug category whose Hit item counts clicks in hits.
		QuickGuiCallback debugMenu = gui =>
		{
			using (gui.MenuCategory("Debug"))
			{
				if (gui.MenuItem("Hit"))
					hits++;
			}
		};
		App.Dev.AddDebugMenus(debugMenu);
		using var h = new QuickHarness(App.Dev);
		App.Dev.ShowConsole();
		try
		{
			// One frame has to run before the Debug category exists in the menu bar.
			h.Frame();
			var debug = DevWidgets.OfType<MenuCategory>().Single(c => c.Text == "Debug");
			h.Click(debug);
			h.Click(QuickHarness.All(debug.MenuBox).OfType<MenuItem>().Single());
			Assert.Equal(1, hits);

			var category = DevWidgets.OfType<MenuCategory>().Single(c => c.Text == "Console");
			h.Click(category);
			// Takes the history limit field as the last text field in the Console menu, so adding
			// a field after it would break this.
			var field = QuickHarness.All(category.MenuBox).OfType<TextEditField>().Last();
			h.Click(field);
			field.Text = typed;
			// Clicking elsewhere takes focus from the field and commits the text: "0" ends as 1
			// and "3000000000" as int.MaxValue.
			h.Click(console);
			Assert.Equal(limit, console.MaxCommandHistory);
		}
		finally
		{
			App.Dev.RemoveDebugMenus(debugMenu);
			App.Dev.HideConsole();
			// Puts back a limit of 100 for the tests that follow.
			console.MaxCommandHistory = 100;
		}
	}

	[Fact]
	public void EditorAndProfilerWindowsOpenAndClose()
	{
		using var h = new QuickHarness(App.Dev);
		// The editor window is expected to open at this cursor position.
		h.Input.Mouse = new(300, 200);
		h.Frame();
		App.Dev.OpenEditorWindow(new List<List<int>> { new() { 1 } });
		h.Frame();
		// "List`1" is the reflection name of the generic List<T>.
		var editor = DevWidgets.OfType<WindowBox>().Single(w => w.TitleText == "List`1");
		Assert.Equal(h.Input.Mouse, editor.Location);
		// Right-clicking the row of the inner list and choosing Open in Window gives a second
		// editor titled "List`1".
		h.Click(QuickHarness.All(editor).OfType<Button>().Single(b => b.Text == "+ [0] (List`1)"), InputButtonID.MouseRight);
		h.Click(h.MenuItem("Open in Window"));
		var editors = DevWidgets.OfType<WindowBox>().Where(w => w.TitleText == "List`1").ToList();
		Assert.Equal(2, editors.Count);
		foreach (var window in editors)
			h.Click(window.CloseButton);
		Assert.Empty(DevWidgets.OfType<WindowBox>().Where(w => w.TitleText == "List`1"));

		Profiler.BeginFrame();
		Profiler.BeginSample("outer");
		Profiler.BeginSample("inner");
		Profiler.EndSample();
		Profiler.EndSample();
		Profiler.EndFrame();
		App.Dev.ShowProfilerWindow();
		// Called twice, yet Single below requires exactly one profiler window.
		App.Dev.ShowProfilerWindow();
		h.Frame();
		var profiler = DevWidgets.OfType<ProfilerWindow>().Single();
		// The timeline is the one widget drawn by a WidgetDelegatedRenderer.
		var timeline = QuickHarness.All(profiler).Single(w => w.Components.OfType<WidgetDelegatedRenderer>().Any());
		// The frame's row, then one row for each level of samples.
		Assert.Equal(60, timeline.Height);
		h.Click(profiler.CloseButton);
		Assert.Empty(DevWidgets.OfType<ProfilerWindow>());
	}

	/// <summary>
	/// The entry field fills the console's bottom bar beside its buttons, though its single-line
	/// style is 28 high.
	/// </summary>
	[Fact]
	public void TheConsoleEntryFieldFillsTheBottomBar()
	{
		var console = DevWidgets.OfType<ScriptConsole>().Single();
		using var h = new QuickHarness(App.Dev);
		App.Dev.ShowConsole();
		try
		{
			h.Frame();
			var field = QuickHarness.All(console).OfType<TextEditField>().Single();
			var submit = QuickHarness.All(console).OfType<Button>().Single(b => b.Text == "Submit");
			// Together these place the field on the Submit button's row at its height, with its
			// right edge meeting Submit's left edge.
			Assert.Equal(submit.ScreenRect.Y, field.ScreenRect.Y);
			Assert.Equal(submit.ScreenRect.Height, field.ScreenRect.Height);
			Assert.Equal(submit.ScreenRect.X, field.ScreenRect.Right);
		}
		finally
		{
			App.Dev.HideConsole();
		}
	}
}
