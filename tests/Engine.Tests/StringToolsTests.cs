/*
 * Checks that formatting any of these strings and then deformatting the result gives back the
 * original text.
 */
using Xunit;

namespace Ixmeno.Tests;

public class StringToolsTests
{
	[Theory]
	[InlineData("plain")]
	[InlineData("a \"quoted\", (listed) ; value\n\tsecond line \\ end")]
	public void FormatStringRoundTrips(string s)
	{
		Assert.Equal(s, StringTools.DeformatString(StringTools.FormatString(s, forceFormat: true)));
	}
}
