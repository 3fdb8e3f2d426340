#define PROFILER
using Ixmeno.Developer;
using Ixmeno.Developer.Profiling;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.Graphics;
using Xunit;

namespace Ixmeno.Tests.Quick;

[Collection("App")]
public class DeveloperToolsTests
{
	private static IEnumerable<Widget> DevWidgets => QuickHarness.All(App.Dev.RootWidget);

	[Fact]
	public void ZeroTypedAsTheCommandHistoryLimitInTheConsoleMenuGivesOne()
	{
		var console = DevWidgets.OfType<ScriptConsole>().Single();
		using var h = new QuickHarness(App.Dev);
		App.Dev.ShowConsole();
		try
		{
			h.Frame();
			var category = DevWidgets.OfType<MenuCategory>().Single(c => c.Text == "Console");
			h.Click(category);
			var field = QuickHarness.All(category.MenuBox).OfType<TextEditField>().Last();
			h.Click(field);
			field.Text = "0";
			h.Click(console);
			Assert.Equal(1, console.MaxCommandHistory);
		}
		finally
		{
			App.Dev.HideConsole();
			console.MaxCommandHistory = 100;
		}
	}

	[Fact]
	public void EditorAndProfilerWindowsOpenAndClose()
	{
		using var h = new QuickHarness(App.Dev);
		h.Mouse = new(300, 200);
		h.Frame();
		App.Dev.OpenEditorWindow(new List<int> { 1 });
		h.Frame();
		var editor = DevWidgets.OfType<WindowBox>().Single(w => w.TitleText == "List`1");
		Assert.Equal(h.Mouse, editor.Location);
		h.Click(editor.CloseButton);
		Assert.DoesNotContain(editor, DevWidgets);

		Profiler.BeginFrame();
		Profiler.BeginSample("outer");
		Profiler.BeginSample("inner");
		Profiler.EndSample();
		Profiler.EndSample();
		Profiler.EndFrame();
		App.Dev.ShowProfilerWindow();
		App.Dev.ShowProfilerWindow();
		h.Frame();
		var profiler = DevWidgets.OfType<ProfilerWindow>().Single();
		var timeline = QuickHarness.All(profiler).Single(w => w.Components.OfType<WidgetDelegatedRenderer>().Any());
		// The frame's row, then one row for each level of samples.
		Assert.Equal(60, timeline.Height);
		h.Click(profiler.CloseButton);
		Assert.Empty(DevWidgets.OfType<ProfilerWindow>());
	}
}
