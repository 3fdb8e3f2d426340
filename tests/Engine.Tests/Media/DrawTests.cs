using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Null;
using Ixmeno.Graphics.RenderTrees;
using Xunit;
using Vector3 = Ixmeno.Graphics.Vector3;

namespace Ixmeno.Tests.Media;

/// <summary>
/// The Null renderer, keeping every quad drawn with the transform, clipper and colour in force.
/// </summary>
internal class CaptureGraphics : NullGraphicsManager
{
	public readonly List<(Quad[] Quads, Matrix Transform, IntRect? Clipper, Color Color)> Draws = new();

	public CaptureGraphics() : base(App.Window) { }

	public IEnumerable<Quad> Quads => Draws.SelectMany(d => d.Quads);

	public override void Draw<T>(in T primitive)
	{
		if (primitive is Quad q)
			Draws.Add(([q], Transform, Clipper, Color));
	}

	public override void Draw<T>(GraphicsArray<T> array, int start, int count)
	{
		if (array is GraphicsArray<Quad> quads)
			Draws.Add((Enumerable.Range(start, count).Select(i => quads[i]).ToArray(), Transform, Clipper, Color));
	}
}

[Collection("App")]
public class DrawTests
{
	[Fact]
	public void ConstantOfARealShaderCanBeSetAndReadByName()
	{
		_ = new ShaderConstant(App.Graphics.DefaultShader, "_mediaTestScale", ShaderConstantType.Float);

		App.Graphics.SetFloat("_mediaTestScale", 2.5f);

		Assert.Equal(2.5f, App.Graphics.GetFloat("_mediaTestScale"));
		Assert.Equal(2.5f, App.Graphics.GetFloat(ShaderConstantID.Lookup("_mediaTestScale", ShaderConstantType.Float)));
	}

	[Fact]
	public void CircleIsAStripOfQuadCountQuadsOnTheUnitCircleWithUAcrossIt()
	{
		var gfx = new CaptureGraphics();
		using var circle = new CircleRenderer { QuadCount = 8, InnerRadius = 5, Thickness = 2 };

		circle.Draw(gfx);
		Quad[] quads = gfx.Quads.ToArray();

		Assert.Equal(8, quads.Length);
		Assert.Equal(5f, gfx.GetFloat(BuiltinShaderConstantIDs.InnerRadius));
		Assert.Equal(2f, gfx.GetFloat(BuiltinShaderConstantIDs.Thickness));
		for (int i = 0; i < 8; i++)
		{
			float angle = i * MathF.PI / 4;
			Assert.Equal(MathF.Cos(angle), quads[i].V1.Location.X, 4);
			Assert.Equal(MathF.Sin(angle), quads[i].V1.Location.Y, 4);
			Assert.Equal(i / 8f, quads[i].V1.TextureUV.X, 4);
			Assert.Equal((i + 1) / 8f, quads[i].V4.TextureUV.X, 4);
			Assert.Equal(new Vector2(i / 8f, 1), quads[i].V3.TextureUV);
		}

		circle.QuadCount = 4;
		gfx.Draws.Clear();
		circle.Draw(gfx);
		Assert.Equal(4, gfx.Quads.Count());
	}

	[Fact]
	public void RenderTreeDrawsDynamicLeavesWithTheirNodeSettingsAndCachesStaticBatches()
	{
		var gfx = new CaptureGraphics();
		using var root = new RenderTreeRoot();
		var dynamicNode = new InternalNode { Transform = Matrix.Scaling(2, 2, 1), ColorScale = new Color(1, 0.5f, 1, 1) };
		var staticNode = new InternalNode { PerformanceMode = RenderPerformanceMode.Static };
		var a = new QuadNode();
		a.GetQuadRef() = new Quad(new Rect(0, 0, 1, 1));
		var b = new QuadNode();
		b.GetQuadRef() = new Quad(new Rect(5, 0, 1, 1));
		var c = new QuadNode();
		c.GetQuadRef() = new Quad(new Rect(0, 5, 1, 1));
		dynamicNode.Add(a);
		staticNode.Add(b);
		staticNode.Add(c);
		root.Add(dynamicNode);
		root.Add(staticNode);

		root.Draw(gfx);

		Assert.Equal(2, gfx.Draws.Count);
		Assert.Equal(Matrix.Scaling(2, 2, 1), gfx.Draws[0].Transform);
		Assert.Equal(new Color(1, 0.5f, 1, 1), gfx.Draws[0].Quads[0].V1.Color);
		// The two static quads share a material and settings, so they are one batch.
		Assert.Equal(2, gfx.Draws[1].Quads.Length);
		Assert.Equal(Matrix.Identity, gfx.Draws[1].Transform);

		c.GetQuadRef().SetPosition(new Rect(0, 9, 1, 1), 0);
		c.QuadRefModified();
		gfx.Draws.Clear();
		root.Draw(gfx);
		Assert.Equal(9f, gfx.Draws[1].Quads[1].V1.Location.Y);
	}
}
