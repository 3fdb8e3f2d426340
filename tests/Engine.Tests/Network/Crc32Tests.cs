/*
 * Checks the standard CRC-32 of "123456789", 0xCBF43926, computed in one call and in two calls
 * after Initialize.
 */
using Ixmeno.IO;
using Xunit;

namespace Ixmeno.Tests.Network;

public class Crc32Tests
{
	[Fact]
	public void ChecksumOfTheCheckStringIsTheStandardOneAlsoWhenFedInParts()
	{
		var crc = new Crc32();
		byte[] bytes = "123456789"u8.ToArray();
		crc.Initialize();
		Assert.Equal(0xCBF43926u, crc.ComputeCrc(bytes, 0, 9));
		crc.Initialize();
		crc.ComputeCrc(bytes, 0, 4);
		Assert.Equal(0xCBF43926u, crc.ComputeCrc(bytes, 4, 5));
	}
}
