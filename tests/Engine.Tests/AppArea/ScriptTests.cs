/*
 * Runs Python through the scripting layer and checks what reaches Logger.History: standard output,
 * standard error, and output printed before an error is raised. It also runs console commands from
 * inside a Director frame. Tests in the App collection share the started engine and run one at a
 * time. The Ctrl+tilde test installs a ScriptedInput during frame 0 and expects the console to be
 * showing once the loop exits.
 */
using Ixmeno.Application;
using Ixmeno.Input;
using Ixmeno.Logging;
using Ixmeno.Scripting;
using Microsoft.Scripting;
using Xunit;

namespace Ixmeno.Tests.AppArea;

[Collection("App")]
public class ScriptTests
{
	/// <summary>
	/// Searches the whole shared history, so an entry with the same type and text written by an
	/// earlier test in the collection also satisfies it.
	/// </summary>
	private static bool Logged(LogTypes type, string text)
		=> Logger.History.Any(e => e.LogType == type && e.Text == text);

	[Fact]
	public void PythonOutputErrorsAndPartialOutputReachTheLog()
	{
		var scripts = new ScriptManager();
		var scope = scripts.CreateScope();
		scripts.ExecuteString("x = 6 * 7\nprint('out', x)", scope, SourceCodeKind.Statements);
		scripts.ExecuteString("import sys\nsys.stderr.write('err 1\\n')", scope, SourceCodeKind.Statements);
		// The script prints before raising, so "before" must be logged even though the call itself
		// throws.
		Assert.ThrowsAny<Exception>(() => scripts.ExecuteString("print('before')\nraise ValueError('boom')", scope, SourceCodeKind.Statements));

		Assert.True(Logged(LogTypes.ScriptOutput, "out 42"));
		Assert.True(Logged(LogTypes.ScriptOutputError, "err 1"));
		Assert.True(Logged(LogTypes.ScriptOutput, "before"));
	}

	[Fact]
	public void ConsoleCommandsRunInTheLoopAndCtrlTildeShowsTheConsole()
	{
		var director = new Director();
		App.Setters.Director = director;
		director.PushDevState(App.Dev);
		var input = new ScriptedInput();
		var log = new List<string>();
		var state = new Probe("console state", log);
		state.OnUpdate = () =>
		{
			if (director.FrameCount == 0)
			{
				App.Dev.ExecuteCommand("21 * 2");
				App.Dev.ExecuteCommand("print(state.Name)");
				App.Dev.ExecuteCommand("1/0");
				App.Input.InputFilter = input;
				input.Next(Key.ViControl, Key.ViTildeBacktick);
			}
		};
		// Exit is requested from FrameEnded once FrameCount reaches 2, which lets the key press
		// queued in frame 0 be read in a later frame; the iterator then ends and Count() returns.
		director.FrameEnded += (_, _) => { if (director.FrameCount >= 2) director.Exit(); };
		try
		{
			director.GetRunIterator(state).Count();
			Assert.True(App.Dev.IsShowing);
		}
		finally
		{
			// Puts the shared App state back, console hidden and no filter installed, so later
			// tests in the collection do not inherit them.
			App.Dev.HideConsole();
			App.Input.InputFilter = null;
		}

		Assert.True(Logged(LogTypes.ScriptInput, "> 21 * 2"));
		Assert.True(Logged(LogTypes.ScriptOutput, "42"));
		Assert.True(Logged(LogTypes.ScriptOutput, "console state"));
		// Only part of the division error's text is matched, since the full message comes from the
		// Python runtime.
		Assert.Contains(Logger.History, e => e.LogType == LogTypes.ScriptOutputError && e.Text.Contains("zero"));
	}
}
