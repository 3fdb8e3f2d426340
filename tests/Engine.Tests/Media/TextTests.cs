/*
 * Lays text out with the Null renderer's font, where each glyph is a square and each line is
 * FontSize high, so expected cells are multiples of the font size. The tests draw text straight to
 * the capture renderer, then use TextBuilder to wrap, truncate, align and apply markup, and
 * finally read an outline effect from object text and apply it to a bitmap.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Xunit;

namespace Ixmeno.Tests.Media;

/// <summary>
/// The Null renderer's font makes every glyph FontSize square and every line FontSize high.
/// </summary>
[Collection("App")]
public class TextTests
{
	/// <summary>
	/// Gets the cell of each drawn glyph, in text order.
	/// </summary>
	static IntRect[] Glyphs(TextBuilder builder) =>
		builder.GetGeometry().Where(g => g.Pass == 0 && g.Quad is not null).Select(g => g.Position).ToArray();

	[Fact]
	public void DrawTextDrawsAGlyphQuadForEachVisibleCharacterFromLoc()
	{
		var gfx = new CaptureGraphics();

		// Of the six characters, the space and the newline draw no quad, so four glyphs remain.
		// The space still advances, so c starts at 100 + 3 × 10 = 130, and d starts the next line
		// at y 60.
		Font.Default.DrawText(gfx, "ab c\nd", new Vector2(100, 50), Color.Red, Color.TransparentWhite, 10);

		Quad[] quads = gfx.Quads.ToArray();
		Assert.Equal(4, quads.Length);
		Assert.Equal(new Vector2(100, 50), new Vector2(quads[0].V1.Location.X, quads[0].V1.Location.Y));
		Assert.Equal(130f, quads[2].V1.Location.X);
		Assert.Equal(new Vector2(100, 60), new Vector2(quads[3].V1.Location.X, quads[3].V1.Location.Y));
		Assert.Equal(Color.Red, quads[0].V1.Color);
	}

	[Theory]
	[InlineData(OversizeMode.Wrap, HAlignment.Left, "aaa bbb ccc", "0,0 10,0 20,0 0,10 10,10 20,10 0,20 10,20 20,20")]
	[InlineData(OversizeMode.Wrap, HAlignment.Right, "aaa bbb", "20,0 30,0 40,0 20,10 30,10 40,10")]
	[InlineData(OversizeMode.Wrap, HAlignment.Center, "abcdefg", "0,0 10,0 20,0 30,0 40,0 15,10 25,10")]
	[InlineData(OversizeMode.Ellipses, HAlignment.Left, "abcdefgh\nxy", "0,0 10,0 20,0 30,0 40,0 0,10 10,10")]
	[InlineData(OversizeMode.None, HAlignment.Left, "abcdefg", "0,0 10,0 20,0 30,0 40,0 50,0 60,0")]
	public void LinesWrapTruncateAndAlignInTheRect(OversizeMode mode, HAlignment align, string text, string cells)
	{
		// At FontSize 10 the rect's width of 50 fits five glyphs. Wrapping breaks at spaces where
		// there are any, else inside the word; centred, the leftover "fg" is 20 wide, so it starts
		// at (50 − 20) / 2 = 15. Ellipses cuts the long line to five cells, and None runs past the
		// rect.
		var builder = new TextBuilder(text, new IntRect(0, 0, 50, 100)) { FontSize = 10, OversizeMode = mode, HAlignment = align };

		Assert.Equal(cells, string.Join(" ", Glyphs(builder).Select(r => $"{r.X},{r.Y}")));
	}

	[Fact]
	public void MarkupSetsColourSizeAndBackgroundOfItsContent()
	{
		var builder = new TextBuilder(Color.Blue.FormatWithXml("a") + "<s20>b</s20><bgcolor name=\"Red\">c</bgcolor>d", new IntRect(0, 0, 200, 100))
		{
			FontSize = 10,
			XmlFormatting = true,
			VAlignment = VAlignment.Bottom,
		};

		var geometry = builder.GetGeometry();
		var glyphs = geometry.Where(g => g.Pass == 0).ToArray();
		Assert.Equal(Color.Blue, glyphs[0].Quad!.Value.V1.Color);
		Assert.Equal(Color.White, glyphs[1].Quad!.Value.V1.Color);
		// b is 20 high and follows a's 10 pixels; bottom alignment puts the 20-high line at 100 −
		// 20 = 80.
		Assert.Equal(new IntRect(10, 80, 20, 20), glyphs[1].Position);
		// The smaller glyphs sit on the bottom of the 20-high line.
		Assert.Equal(90f, glyphs[3].Quad!.Value.V1.Location.Y);
		var background = Assert.Single(geometry, g => g.Pass == -1);
		// The background quad is drawn in pass −1, before the glyphs, and covers c's cell at x 30,
		// 10 wide and the full line height of 20.
		Assert.Equal(new IntRect(30, 80, 10, 20), background.Position);
		Assert.Equal(Color.Red, background.Quad!.Value.V1.Color);
		// The measured size is 10 + 20 + 10 + 10 = 50 wide and one 20-high line.
		Assert.Equal(new Vector2(50, 20), builder.MeasureSize());
	}

	[Fact]
	public void OuterStrokeReadFromTextPadsGlyphsAndFadesAnOutlineAroundThem()
	{
		var text = "E = { Type = OuterStroke, Value = { Color = { R = 255, G = 0, B = 0, A = 255 }, AbsoluteThickness = 2 } }";
		var effect = App.ObjectTextSerializer.Read<IFontEffect>(ObjectText.OTFileNode.Parse(text)["E"]);
		var data = new TextureData(new IntVector2(5, 5), 1);
		data[2, 2, 0] = new IntColor(255, 255, 255, 255);

		// A thickness of 2 pads each side by 2, so the 1 by 1 glyph at (2, 2) grows to the whole 5
		// by 5 bitmap.
		GlyphPadding padding = effect.GetExtraGlyphPadding(16);
		effect.ApplyEffect(data, 16, new IntRect(2, 2, 1, 1), padding);

		Assert.Equal(new IntRect(0, 0, 5, 5), padding.ExtendRect(new IntRect(2, 2, 1, 1)));
		// The glyph pixel stays white, while the red outline's alpha fades with distance: 127
		// beside it, 74 on the diagonal and 0 two pixels away.
		Assert.Equal(new IntColor(255, 255, 255, 255), data[2, 2, 0]);
		Assert.Equal(new IntColor(255, 0, 0, 127), data[3, 2, 0]);
		Assert.Equal(new IntColor(255, 0, 0, 74), data[1, 1, 0]);
		Assert.Equal(IntColor.Zero, data[4, 2, 0]);
	}
}
