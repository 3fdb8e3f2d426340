/*
 * Tests the ObjectText format: parsing text into a node tree, saving and reloading it, finding
 * nodes by name and path, and rejecting bad text with its line and column. It also edits trees in
 * place and reads values through ObjectTextSerializer, including expressions and suffixes.
 */
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.ObjectText;
using Xunit;

namespace Ixmeno.Tests.Serialization;

public class ObjectTextTests
{
	/// <summary>
	/// Covers ';' comments, escaped quotes, lists, a nested group, an expression referring to a
	/// sibling, an empty list, an empty list entry, a trailing comma, a name with no value and a
	/// reference path.
	/// </summary>
	private const string Sample = "; settings\n" +
		"Title = \"Hello, \\\"world\\\"\" ; quoted\n" +
		"Size = (640, 480)\n" +
		"Window = {\n" +
		"\tWidth = 320\n" +
		"\tHeight = (&Width)*2\n" +
		"\tFlags = ()\n" +
		"}\n" +
		"Items = ({ Name = a }, { Name = b, Tags = (x, , y) },)\n" +
		"Empty =\n" +
		"Alias = &Window/Width\n";

	[Fact]
	public void TextParsesWritesAndReparsesToTheSameTree()
	{
		string path = Path.Combine(Path.GetTempPath(), $"ser-{Guid.NewGuid():N}.ot");
		try
		{
			OTFileNode first = OTFileNode.Parse(Sample, path);
			first.Save();
			OTFileNode root = OTFileNode.Load(path);
			// Saving then loading must give the same defining text as the parsed tree.
			Assert.Equal(first.GetDefiningText(), root.GetDefiningText());

			Assert.Equal("Hello, \"world\"", ((OTFieldNode)root["Title"]).Value);
			Assert.Equal(2, ((OTListNode)root["Size"]).Count);
			// "window" finds the entry "Window"; the duplicate-name case for "A" and "a" below
			// also rests on names matching without regard to case.
			var window = (OTGroupNode)root["window"];
			Assert.Equal("(&Width)*2", ((OTFieldNode)window["Height"]).Value);
			Assert.Equal(0, ((OTListNode)window["Flags"]).Count);
			var items = (OTListNode)root["Items"];
			Assert.Equal(2, items.Count);
			// List items are addressed by index in a path: "1" is the second item.
			IOTNode tags = root.FindAtPath("Items/1/Tags", false)!;
			Assert.IsType<OTVoidNode>(((OTListNode)tags)[1]);
			// "(x, , y)" keeps the empty entry as a void node, while the trailing comma of Items
			// adds no item.
			Assert.Equal(3, ((OTListNode)tags).Count);
			Assert.IsType<OTVoidNode>(root["Empty"]);
			// The reference resolves to the Width node itself, not a copy of it.
			Assert.Same(window["Width"], ((OTReferenceNode)root["Alias"]).FindFinalTarget());
			Assert.Same(window["Width"], root.FindAtPath("Alias", true));
			Assert.Equal(path + ":Items/1/Tags", tags.PathWithFile);
		}
		finally
		{
			File.Delete(path);
		}
	}

	[Theory]
	[InlineData("A = {\n\tB = 1\n", "1:5: Missing '}'")]
	[InlineData("A = 1\nB = \"abc\n", "2:5: Missing '\"'")]
	[InlineData("A = 1\na = 2", "2:1: Duplicate name")]
	[InlineData("A 1", "1:4: Expected '='")]
	[InlineData("A = (1, 2", "1:5: Missing ')'")]
	[InlineData("A = 1 }", "1:7: Expected a name")]
	[InlineData("A = & \n", "1:7: Expected a path")]
	public void BadTextIsRejectedWithItsPosition(string text, string start)
	{
		// The message begins with line:column, e.g. "2:1" for the duplicate on the second line.
		var ex = Assert.Throws<FormatException>(() => OTFileNode.Parse(text));
		Assert.StartsWith(start, ex.Message);
	}

	[Fact]
	public void NodesAreMadeReplacedLinkedAndRemovedInPlace()
	{
		OTFileNode root = OTFileNode.Parse("A = 1\nL = (x, y)\nG = { K = v }");
		IOTNode dest = root["A"];
		// Afterwards dest is the node stored under A, and the new leaf C is void.
		IOTNode made = OTNode.MakeAtPath(ref dest, "B/C");
		Assert.Same(root["A"], dest);
		Assert.IsType<OTVoidNode>(made);
		Assert.Equal("A/B/C", made.PathWithFile);

		IOTNode list = root["L"];
		// In a two-item list, index 2 appends a third item; index 4 would leave a gap and throws.
		Assert.Equal("2", OTNode.MakeAtPath(ref list, "2").Name);
		Assert.Equal(3, ((OTListNode)list).Count);
		Assert.Throws<ArgumentException>(() => OTNode.MakeAtPath(ref list, "4"));

		var group = (OTGroupNode)root["G"];
		Assert.Same(group, OTGroupNode.Replace(group));
		// A link made before the replacement resolves to the replacing node.
		var link = new OTSymLink(group["K"]);
		OTListNode replaced = OTListNode.Replace(group["K"], 2);
		Assert.Same(replaced, link.GetNode());
		Assert.Equal("G/K", replaced.PathWithFile);

		// Replaces L with a group parsed from the text and returns it.
		IOTNode parsed = root.LocalChildren.Replace(root["L"], "{ X = (1, 2) }");
		Assert.Same(parsed, root["L"]);
		Assert.Equal("L/X/1", root.FindAtPath("L/X/1", false)!.PathWithFile);
		Assert.True(root.LocalChildren.Remove(root["A"]));
		Assert.False(root.Contains("A"));
		var items = (OTListNode)root.FindAtPath("L/X", false)!;
		Assert.True(items.LocalChildren.Remove(items[0]));
		// Removing item 0 renumbers the rest: the former item 1 is now at L/X/0.
		Assert.Equal("L/X/0", items[0].PathWithFile);
		// Remove returns false for a node that isn't in that list.
		Assert.False(items.LocalChildren.Remove(root["G"]));
	}

	[Theory]
	[InlineData("(&Width)*2", 640)]
	public void ExpressionsReadAsIntegers(string expression, int expected)
	{
		OTFileNode root = OTFileNode.Parse("Width = 320\nV = " + expression);
		// With Width = 320, (&Width)*2 reads as 640.
		Assert.Equal(expected, new ObjectTextSerializer().ReadFromPath<int>(root, "V"));
	}

	[Theory]
	[InlineData("50%", 0.5)]
	[InlineData("180d", Math.PI)]
	public void SuffixesReadAsNumbers(string expression, double expected)
	{
		OTFileNode root = OTFileNode.Parse("V = " + expression);
		// 50% reads as 0.5 and 180d as π radians.
		Assert.Equal(expected, new ObjectTextSerializer().ReadFromPath<double>(root, "V"), 12);
	}

	[Fact]
	public void AFractionIsNoInteger()
	{
		OTFileNode root = OTFileNode.Parse("V = 2.5");
		Exception ex = Assert.ThrowsAny<Exception>(() => new ObjectTextSerializer().ReadFromPath<int>(root, "V"));
		// Walks down to the innermost exception, whose message names the mismatch.
		while (ex.InnerException is not null)
		{
			ex = ex.InnerException;
		}
		Assert.Contains("not compatible", ex.Message);
	}
}
