/*
 * Reads colours from object text in four forms (a name, a byte tuple, HSV fields and mixed float
 * and byte RGB fields), writes each back and reads it again. A second test converts from hex to
 * bytes and to HSV and back.
 */
using Ixmeno.Graphics;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.ObjectText;
using Xunit;

namespace Ixmeno.Tests.Media;

public class ColorTests
{
	[Theory]
	[InlineData("Cyan", 0, 1, 1, 1)]
	[InlineData("(255, 51, 0)", 1, 0.2f, 0, 1)]
	[InlineData("{ H = 240, S = 1, V = 0.5, A = 51 }", 0, 0, 0.5f, 0.2f)]
	[InlineData("{ Rf = 0.5, G = 255, B = 0, Af = 0.25 }", 0.5f, 1, 0, 0.25f)]
	public void ColorReadsFromANameListOrHsvAndRgbFields(string text, float r, float g, float b, float a)
	{
		var s = new ObjectTextSerializer();

		Color color = s.Read<Color>(OTFileNode.Parse("C = " + text)["C"]);

		Assert.Equal(new Color(r, g, b, a), color);
		var root = new OTFileNode();
		s.WriteToPath(root, "C", color, typeof(Color));
		Assert.Equal(color, s.Read<Color>(OTFileNode.Parse(OTWriter.WriteFile(root))["C"]));
	}

	[Fact]
	public void HexAndHsvConvertBothWays()
	{
		Color color = Color.FromHex("#3366CC80");

		Assert.Equal(new IntColor(0x33, 0x66, 0xCC, 0x80), new IntColor(color));
		color.ToHSVA(out float h, out float s, out float v, out float a);
		// For bytes 51, 102, 204 the channels are 0.2, 0.4 and 0.8: value is the maximum 0.8,
		// saturation (0.8 − 0.2) / 0.8 = 0.75, and since blue is the maximum the hue is 60 × (4 +
		// (0.2 − 0.4) / 0.6) = 220.
		Assert.Equal(220f, h, 3);
		Assert.Equal(0.75f, s, 5);
		Assert.Equal(0.8f, v, 5);
		// The HSV round trip is float arithmetic, so colours are compared within a tolerance.
		Assert.Equal(color, Color.FromHSVA(h, s, v, a), new ColorComparer());
	}

	class ColorComparer : IEqualityComparer<Color>
	{
		/// <summary>
		/// Colours count as equal when the summed difference over all four channels is under 1e-5.
		/// </summary>
		public bool Equals(Color x, Color y) => MathF.Abs(x.R - y.R) + MathF.Abs(x.G - y.G) + MathF.Abs(x.B - y.B) + MathF.Abs(x.A - y.A) < 1e-5f;
		public int GetHashCode(Color c) => 0;
	}
}
