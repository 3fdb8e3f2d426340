/*
 * Checks helpers in Extensions and Util. The Stream pointer Write and Read overloads must copy
 * 3000 bytes exactly into a stream and back. Downloading from a file URI must deliver every byte
 * and end with a full progress report. RemoveCharacters must drop characters matching a predicate.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace Ixmeno.Tests.Core;

public class UtilitiesTests
{
	/// <summary>
	/// The test project compiles no unsafe code, so the pointer overloads are called through reflection.
	/// </summary>
	[Fact]
	public void PointerStreamWriteAndReadCopyPastTheChunkBuffer()
	{
		// The values i * 7 wrap through the byte range, so a misplaced or repeated block would
		// show up as a mismatch.
		byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
		// Selects public methods taking a Stream, a pointer and one more argument; Single then
		// requires exactly one Write and one Read of that shape.
		var methods = typeof(Extensions).GetMethods().Where(m => m.GetParameters() is [{ ParameterType.Name: "Stream" }, { ParameterType.IsPointer: true }, _]);
		var write = methods.Single(m => m.Name == "Write");
		var read = methods.Single(m => m.Name == "Read");
		var stream = new MemoryStream();
		var source = GCHandle.Alloc(data, GCHandleType.Pinned);
		// The target is larger than the data, so Read must stop at the stream's end and return the
		// 3000 bytes it copied.
		var back = new byte[4000];
		var target = GCHandle.Alloc(back, GCHandleType.Pinned);
		try
		{
			// The pinned handles keep both arrays from moving while their addresses are in use.
			write.Invoke(null, [stream, source.AddrOfPinnedObject(), data.Length]);
			Assert.Equal(data, stream.ToArray());
			stream.Position = 0;
			Assert.Equal(3000, read.Invoke(null, [stream, target.AddrOfPinnedObject(), back.Length]));
			Assert.Equal(data, back[..3000]);
		}
		finally
		{
			source.Free();
			target.Free();
		}
	}

	[Fact]
	public async Task DownloadFromAFileUriReportsTheFinalProgress()
	{
		string file = Path.GetTempFileName();
		try
		{
			File.WriteAllText(file, new string('x', 10000));
			var reports = new List<(long, long)>();
			var target = new MemoryStream();
			await Util.DownloadFileAsync(new Uri(file), target, progress: new SyncProgress(reports));
			Assert.Equal(10000, target.Length);
			// The last report must read 10000 in both fields.
			Assert.Equal((10000L, 10000L), reports[^1]);
			Assert.Equal(10000, (await Util.DownloadStringAsync(new Uri(file))).Length);
		}
		finally
		{
			File.Delete(file);
		}
	}

	/// <summary>
	/// Records each report on the calling thread as it arrives, whereas Progress&lt;T&gt; posts
	/// reports to its captured context.
	/// </summary>
	sealed class SyncProgress(List<(long, long)> reports) : IProgress<(long, long)>
	{
		public void Report((long, long) value) => reports.Add(value);
	}

	[Theory]
	[InlineData("a1b2c", "abc")]
	[InlineData("abc", "abc")]
	public void RemoveCharactersDropsTheMatches(string text, string expected)
	{
		Assert.Equal(expected, text.RemoveCharacters(char.IsDigit));
	}
}
