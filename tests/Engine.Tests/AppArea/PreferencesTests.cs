/*
 * Checks AppPreferences in two ways. First, a lookup miss stores the supplied default, or the
 * factory's result, so later plain reads find it. A stored value of the wrong type makes typed
 * reads throw or fail, while a defaulted read replaces it. Second, a mix of float, string and int
 * entries survives writing to object text, formatting, parsing and reading back.
 */
using Ixmeno.Application;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.ObjectText;
using Xunit;

namespace Ixmeno.Tests.AppArea;

public class PreferencesTests
{
	[Fact]
	public void MissesStoreTheDefaultAndWrongTypesAreRefusedOrReplaced()
	{
		var prefs = new AppPreferences();
		Assert.Equal(5, prefs.Get("n", 5));
		Assert.Equal(5, prefs.Get<int>("n"));
		Assert.Equal("made", prefs.Get("s", () => "made"));
		Assert.Equal("made", prefs.Get("s"));
		Assert.Throws<KeyNotFoundException>(() => prefs.Get("missing"));

		prefs.Set("n", "text");
		Assert.Throws<KeyNotFoundException>(() => prefs.Get<int>("n"));
		Assert.False(prefs.TryGet<int>("n", out _));
		// A defaulted read over the wrong-typed "text" entry overwrites it, which is why the
		// TryGet that follows succeeds with 7.
		Assert.Equal(7, prefs.Get("n", 7));
		Assert.True(prefs.TryGet<int>("n", out var n) && n == 7);
	}

	[Fact]
	public void PreferencesRoundTripThroughObjectText()
	{
		var prefs = new AppPreferences();
		prefs.Set("Developer.ConsoleHeight", 42.5f);
		prefs.Set("Name", "player one");
		prefs.Set("Runs", 3);
		var serializer = new ObjectTextSerializer();
		IOTNode root = new OTFileNode();
		serializer.Write(OTNode.MakeAtPath(ref root, "Prefs"), prefs);

		var file = OTFileNode.Parse(OTWriter.WriteFile((OTFileNode)root));
		var read = serializer.Read<AppPreferences>(file["Prefs"]);
		Assert.Equal(3, read.Count);
		Assert.Equal(42.5f, read.Get<float>("Developer.ConsoleHeight"));
		Assert.Equal("player one", read.Get<string>("Name"));
		Assert.Equal(3, read.Get<int>("Runs"));
	}
}
