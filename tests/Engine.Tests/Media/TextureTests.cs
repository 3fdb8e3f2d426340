/*
 * Loads the 4 by 2 test PNG through the texture cache and checks pixels, load options, resizing,
 * mip chains and padding to powers of two, then packs images into an atlas and reuses render
 * targets. Load returns a cached texture shared by every test, so any test that edits its pixels
 * must put them back.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Atlasing;
using Xunit;

namespace Ixmeno.Tests.Media;

/// <summary>
/// Data/pixels4x2.png holds, top row: red, green at alpha 128, transparent black, magenta; bottom
/// row: blue, white, (10, 20, 30) at alpha 0, yellow.
/// </summary>
[Collection("App")]
public class TextureTests
{
	static readonly string Png = SoundStreamTests.Data("pixels4x2.png");
	static readonly IntColor Magenta = new(255, 0, 255, 255);

	[Fact]
	public void PngLoadsIntoACachedTextureWhosePixelsReadBack()
	{
		Texture tex = App.Graphics.Textures.Load(Png);

		Assert.Equal(new IntVector2(4, 2), tex.ActualSize);
		Assert.Equal(new IntColor(255, 0, 0, 255), tex[0, 0]);
		Assert.Equal(new IntColor(0, 255, 0, 128), tex[1, 0]);
		Assert.Equal(new IntColor(255, 255, 0, 255), tex[3, 1]);
		Assert.Same(tex, App.Graphics.Textures.Load(Png));
		Assert.NotSame(tex, App.Graphics.Textures.Load(Png, useExisting: false));

		// Writes to a pixel reach the data from ToData; the pixel is then restored, because the
		// cached texture is shared with other tests.
		tex[2, 1] = Magenta;
		TextureData data = tex.ToData();
		Assert.Equal(Magenta, data[2, 1, 0]);
		Assert.Equal(new IntColor(0, 0, 255, 255), data[0, 1, 0]);
		tex[2, 1] = new IntColor(10, 20, 30, 0);
	}

	[Theory]
	[InlineData(false, false, 3, 0, 255, 0, 255, 0)] // keyed magenta keeps its colour
	[InlineData(true, false, 3, 0, 255, 255, 0, 0)] // then takes its opaque neighbour's (yellow)
	[InlineData(false, true, 1, 0, 0, 128, 0, 128)] // green at alpha 128, premultiplied
	public void LoadPostProcessesColourKeyTransparentFixAndPremultiply(bool fix, bool premultiply, int x, int y, byte r, byte g, byte b, byte a)
	{
		// Each option combination is a separate load; the keyed pixel tested is the magenta one at
		// (3, 0).
		Texture tex = App.Graphics.Textures.Load(Png, colorKey: Magenta, fixTransparentColors: fix, multiplyByAlpha: premultiply);
		Assert.Equal(new IntColor(r, g, b, a), tex[x, y]);
	}

	[Fact]
	public void LoadResizesAndBuildsTheFullMipChain()
	{
		// Resizing sets both the actual and the source size to 8 by 4.
		Texture resized = App.Graphics.Textures.Load(Png, resize: new IntVector2(8, 4));
		Assert.Equal(new IntVector2(8, 4), resized.ActualSize);
		Assert.Equal(new IntVector2(8, 4), resized.SourceSize);
		Assert.Equal(new IntColor(255, 0, 0, 255), resized[0, 0]);

		// Mip levels 0 asks for the full chain: 4 by 2, 2 by 1, 1 by 1, three levels in all.
		Texture tex = App.Graphics.Textures.Load(Png, mipLevels: 0);
		Assert.Equal(3, tex.MipLevels);
		Assert.Equal(new IntVector2(1, 1), tex.GetMipLevelSize(2));
		// Mip 1 (2x1) averages red, green at alpha 128, blue and white into its first texel.
		Assert.Equal(new IntColor(128, 128, 128, 223), tex[0, 0, 1]);
	}

	/// <summary>
	/// A factory for a renderer that needs power-of-2 sizes; the Null renderer makes its textures.
	/// </summary>
	class Pow2Factory : TextureFactory
	{
		/// <summary>
		/// Textures come from the Null renderer's factory; overriding RequirePow2Textures is what
		/// makes the base loader pad.
		/// </summary>
		protected override Texture CreateTexture(TextureData data, bool ownsData, Texture.CreationParameters createParams, TextureSampleMode sampleMode,
			TextureUVMode uMode, TextureUVMode vMode, PerformanceMode perfMode, IntVector2 sourceSize)
			=> App.Graphics.Textures.Create(data, sampleMode, uMode, vMode, perfMode, sourceSize);

		protected override bool RequirePow2Textures() => true;
	}

	[Fact]
	public void Pow2FactoryResizesThenPadsKeepingTheFullMipChain()
	{
		// The image is first resized to 6 by 3, then padded to the next powers of two, 8 by 4.
		// SourceSize keeps 6 by 3, and the chain from 8 by 4 down to 1 by 1 has four levels.
		Texture tex = new Pow2Factory().Load(Png, mipLevels: 0, resize: new IntVector2(6, 3));

		Assert.Equal(new IntVector2(8, 4), tex.ActualSize);
		Assert.Equal(new IntVector2(6, 3), tex.SourceSize);
		Assert.Equal(4, tex.MipLevels);
		Assert.Equal(new IntColor(255, 0, 0, 255), tex[0, 0]);
		// Pixels at x 6 or more, or y 3 or more, are padding and stay zero.
		Assert.Equal(IntColor.Zero, tex[6, 0]);
		Assert.Equal(IntColor.Zero, tex[0, 3]);
	}

	[Fact]
	public void TextureRoundTripsThroughObjectTextToTheSameCachedTexture()
	{
		Texture plain = App.Graphics.Textures.Load(Png);
		// Different load options give a separate cache entry, and each one reads back as its own
		// instance.
		Texture keyed = App.Graphics.Textures.Load(Png, mipLevels: 0, colorKey: Magenta, sampleMode: TextureSampleMode.Point, uMode: TextureUVMode.Wrap);

		Assert.Same(plain, SpriteTests.RoundTrip(plain, out _));
		Assert.Same(keyed, SpriteTests.RoundTrip(keyed, out string text));
		// Mip levels 0 is written as "max".
		Assert.Contains("MipLevels = max", text);
	}

	[Fact]
	public void AtlasPacksEachImageIntoItsOwnRectOrFailsWhenTooSmall()
	{
		var images = new[] { new IntVector2(5, 3), new IntVector2(2, 7), new IntVector2(4, 4) }.Select((size, i) =>
		{
			var data = new TextureData(size, 1);
			// Each image's top-left pixel holds its index + 1 in red, so its copy in the atlas can
			// be identified.
			data[0, 0, 0] = new IntColor((byte)(i + 1), 0, 0, 255);
			return data;
		}).ToList();

		var rects = new List<KeyValuePair<TextureData, IntRect>>();
		TextureData atlas = AtlasGenerator.CreateAtlasTextureData(images, new IntVector2(64, 64), true, 1, rects, default);

		Assert.Equal(3, rects.Count);
		foreach (var (image, rect) in rects)
		{
			Assert.Equal(image.PixelSize, rect.Size);
			Assert.Equal(image[0, 0, 0], atlas[rect.X, rect.Y, 0]);
			foreach (var (other, otherRect) in rects)
				if (other != image)
					Assert.False(new IntRect(rect.X, rect.Y, rect.Width + 1, rect.Height + 1).IntersectsWith(otherRect));
		}
		Assert.Equal(new IntVector2(8, 16), atlas.PixelSize);

		// No image fits a 6-high atlas when one image is 7 high, so the result is null.
		Assert.Null(AtlasGenerator.CreateAtlasTextureData(images, new IntVector2(16, 6), false, 1, new List<KeyValuePair<TextureData, IntRect>>(), default));
	}

	[Fact]
	public void RenderTargetCacheHandsBackAReleasedTargetOfTheSameKind()
	{
		RenderTarget a = RenderTargetCache.Alloc(new IntVector2(16, 8), false, 1, TextureSampleMode.Point, TextureUVMode.Clamp);
		RenderTargetCache.Release(a);

		// A request that differs in the second argument gets a new target rather than the released
		// one.
		Assert.NotSame(a, RenderTargetCache.Alloc(new IntVector2(16, 8), true, 1, TextureSampleMode.Linear, TextureUVMode.Clamp));
		RenderTarget b = RenderTargetCache.Alloc(new IntVector2(16, 8), false, 1, TextureSampleMode.Linear, TextureUVMode.Clamp);
		// A request matching in size, second argument and count gets the released target back even
		// with another sample mode, and the target takes the requested mode.
		Assert.Same(a, b);
		Assert.Equal(TextureSampleMode.Linear, b.SampleMode);
		RenderTargetCache.Release(b);
	}
}
