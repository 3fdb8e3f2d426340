/*
 * Writes three lines through a log input writer and watches Logger.History's change notifications.
 * Each line, whether ended by CRLF or LF, must arrive as its own ScriptOutput entry. Lowering
 * MaxLogEntries to 1 must then remove entries from index 0.
 */
using System.Collections.Specialized;
using Ixmeno.Logging;
using Xunit;

namespace Ixmeno.Tests.Core;

[Collection("App")]
public class LoggingTests
{
	[Fact]
	public void WrittenLinesBecomeEntriesAndTheCapDropsTheOldest()
	{
		var changes = new List<NotifyCollectionChangedEventArgs>();
		NotifyCollectionChangedEventHandler record = (_, e) => changes.Add(e);
		Logger.History.CollectionChanged += record;
		try
		{
			// The last line has no newline; it must still be an entry by the time the writer is
			// disposed.
			using (TextWriter writer = Logger.CreateLogInputWriter(LogTypes.ScriptOutput))
				writer.Write("core-one\r\ncore-two\ncore-three");
			var added = changes.Where(e => e.Action == NotifyCollectionChangedAction.Add)
				.Select(e => (LogEntry)e.NewItems![0]!).Where(e => e.Text.StartsWith("core-")).ToList();
			Assert.Equal(["core-one", "core-two", "core-three"], added.Select(e => e.Text));
			Assert.All(added, e => Assert.Equal(LogTypes.ScriptOutput, e.LogType));

			changes.Clear();
			Logger.History.MaxLogEntries = 1;
			Assert.Single(Logger.History);
			Assert.Contains(changes, e => e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex == 0);
		}
		finally
		{
			Logger.History.CollectionChanged -= record;
			// Restores the cap to 1000 so later tests in the App collection keep a full history.
			Logger.History.MaxLogEntries = 1000;
		}
	}
}
