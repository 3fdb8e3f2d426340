/*
 * RoundTrip writes a value to object text, parses the text and reads the value back; the shader,
 * texture and render-state tests use it as well. The tests here check that a sprite keeps its
 * texture and every setting, that materials fill missing fields with defaults, and that an
 * animated sprite cuts frames from an atlas grid and chooses one by time.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.ObjectText;
using Xunit;

namespace Ixmeno.Tests.Media;

[Collection("App")]
public class SpriteTests
{
	static readonly string Png = SoundStreamTests.Data("pixels4x2.png");

	/// <summary>
	/// Writes the value to object text, parses the text and reads the value back.
	/// </summary>
	internal static T RoundTrip<T>(T value, out string text)
	{
		var root = new OTFileNode();
		// Written under the key "Value" with T as the declared type, which is also the type read
		// back.
		App.ObjectTextSerializer.WriteToPath(root, "Value", value, typeof(T));
		text = OTWriter.WriteFile(root);
		return App.ObjectTextSerializer.Read<T>(OTFileNode.Parse(text)["Value"]);
	}

	[Fact]
	public void SpriteRoundTripsThroughObjectTextWithItsTexture()
	{
		Texture tex = App.Graphics.Textures.Load(Png);
		var sprite = new Sprite(tex, Color.Red, new Vector2(3, 5), new Rect(0.25f, 0, 0.5f, 1)) { Color = Color.Blue, TargetBlendMode = TargetBlendMode.Add };

		Sprite back = RoundTrip(sprite, out _);

		// The texture comes back as the same cached instance, not a new copy.
		Assert.Same(tex, back.Texture);
		Assert.Equal(Color.Red, back.VertexColor);
		Assert.Equal(new Vector2(3, 5), back.Size);
		Assert.Equal(new Rect(0.25f, 0, 0.5f, 1), back.UVRect);
		Assert.Equal(Color.Blue, back.Color);
		Assert.Equal(TargetBlendMode.Add, back.TargetBlendMode);
	}

	[Fact]
	public void MaterialReadFromTextDefaultsItsMissingFields()
	{
		Material empty = App.ObjectTextSerializer.Read<Material>(OTFileNode.Parse("M = {}")["M"]);
		IMaterial textured = App.ObjectTextSerializer.Read<IMaterial>(OTFileNode.Parse($"M = {{ Texture = \"{Png}\" }}")["M"]);

		// An empty Material and a textured IMaterial differ in default colour: Zero for the first,
		// White for the second.
		Assert.Equal(Color.Zero, empty.Color);
		Assert.Null(empty.Texture);
		Assert.Equal(Color.White, textured.Color);
		Assert.Equal(new IntVector2(4, 2), textured.Texture!.ActualSize);
	}

	[Fact]
	public void AnimatedSpriteSlicesAnAtlasGridPicksFramesByTimeAndRoundTrips()
	{
		var text = $"A = {{ AtlasSprite = {{ Texture = \"{Png}\" }}, FrameCount = 3, FrameSize = {{ X = 1, Y = 2 }}, FramesPerRow = 2, " +
			"FramePadding = { X = 1, Y = 0 }, Interval = 0.5, WrapMode = PingPong }";
		var anim = App.ObjectTextSerializer.Read<AnimatedSprite>(OTFileNode.Parse(text)["A"]);

		// The 4 by 2 atlas has 1 by 2 frames with 1 pixel of horizontal padding, so frames step 2
		// pixels: frame 1 starts at u 0.5 with width 1/4, and frame 2 wraps to the second row at v
		// 1.
		Assert.Equal(new Rect(0.5f, 0, 0.25f, 1), anim.Frames[1].UVRect);
		Assert.Equal(new Rect(0, 1, 0.25f, 1), anim.Frames[2].UVRect);
		// With a 0.5 interval, 0.7 falls on frame 1 and 1.4 on frame 2; past the last frame
		// PingPong runs back, so 2.2 lands on frame 1 again.
		Assert.Same(anim.Frames[1], anim.GetSprite(0.7));
		Assert.Same(anim.Frames[2], anim.GetSprite(1.4));
		Assert.Same(anim.Frames[1], anim.GetSprite(2.2));

		AnimatedSprite back = RoundTrip(anim, out _);
		Assert.Equal(3, back.Frames.Length);
		Assert.Equal(anim.Frames[2].UVRect, back.Frames[2].UVRect);
		Assert.Equal(AnimationWrapMode.PingPong, back.WrapMode);
	}
}
