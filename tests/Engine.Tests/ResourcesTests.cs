using System.Resources;
using Xunit;

namespace Ixmeno.Tests;

public class ResourcesTests
{
	[Fact]
	public void EmbeddedResourcesLoadUnderTheDesignerName()
	{
		Assert.Equal(0x89, ValmeLia.Properties.Resources.ArrowDown[0]);
		Assert.NotEmpty(ValmeLia.Properties.Resources.DefaultShader);
	}
}
