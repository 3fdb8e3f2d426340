/*
 * CaptureGraphics extends the Null renderer to record each quad draw together with the transform,
 * clipper and colour in force at that moment. The tests use it to inspect what renderers, lists
 * and render trees submit. Other tests push state stacks, set shader constants, cache shaders,
 * read render-state modes back from object text, and check how static render-tree nodes batch
 * quads by texture and overlap.
 */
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
	/// <summary>
	/// Each entry is one draw call, so the entry count is the call count and an entry's quad count
	/// is the batch size.
	/// </summary>
	public readonly List<(Quad[] Quads, Matrix Transform, IntRect? Clipper, Color Color)> Draws = new();

	public CaptureGraphics() : base(App.Window) { }

	/// <summary>
	/// Flattens every recorded call into one sequence of quads in draw order.
	/// </summary>
	public IEnumerable<Quad> Quads => Draws.SelectMany(d => d.Quads);

	public override void Draw<T>(in T primitive)
	{
		// Primitives other than quads are ignored.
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
	public void StateStacksRestoreAndScreenPointsFollowTheRenderTargetSize()
	{
		var gfx = new CaptureGraphics();
		RenderTarget target = gfx.CreateRenderTarget(new IntVector2(200, 100));
		// The using blocks dispose in reverse order, popping each pushed state.
		using (gfx.PushRenderTarget(target))
		using (gfx.PushTransform(Matrix.ProjectionOrthographic(gfx)))
		using (gfx.PushClipperIntersect(new IntRect(0, 0, 50, 50)))
		using (gfx.PushClipperIntersect(new IntRect(25, 25, 50, 50)))
		{
			// Clippers intersect: (0, 0, 50, 50) and (25, 25, 50, 50) overlap from 25 to 50 on
			// each axis.
			Assert.Equal(new IntRect(25, 25, 25, 25), gfx.Clipper);
			// With an orthographic projection for the 200 by 100 target, world and screen points
			// map one to one, so both conversions return their input.
			Vector3 screen = gfx.WorldPointToScreenPoint(new Vector3(50, 25, 0));
			Assert.Equal(50f, screen.X, 4);
			Assert.Equal(25f, screen.Y, 4);
			Vector3 world = gfx.ScreenPointToWorldPoint(new Vector3(150, 75, 0));
			Assert.Equal(150f, world.X, 3);
			Assert.Equal(75f, world.Y, 3);
		}

		// Once every push is disposed, the clipper, render target and transform are back to none
		// and identity.
		Assert.Null(gfx.Clipper);
		Assert.Null(gfx.RenderTarget);
		Assert.Equal(Matrix.Identity, gfx.Transform);
	}

	[Fact]
	public void ConstantOfARealShaderCanBeSetAndReadByName()
	{
		// The instance is discarded; the test relies only on its construction making the name
		// settable on the default shader.
		_ = new ShaderConstant(App.Graphics.DefaultShader, "_mediaTestScale", ShaderConstantType.Float);

		App.Graphics.SetFloat("_mediaTestScale", 2.5f);

		Assert.Equal(2.5f, App.Graphics.GetFloat("_mediaTestScale"));
		// An ID looked up by name and type reads the same value as the name does.
		Assert.Equal(2.5f, App.Graphics.GetFloat(ShaderConstantID.Lookup("_mediaTestScale", ShaderConstantType.Float)));
	}

	[Fact]
	public void ShaderLoadsOnceAndRoundTripsThroughObjectText()
	{
		string path = SoundStreamTests.Data("pixels4x2.png");
		Shader shader = App.Graphics.Shaders.Load(path, "v", "p");

		// The same path and entry names give the cached shader; other arguments give another
		// shader.
		Assert.Same(shader, App.Graphics.Shaders.Load(path, "v", "p"));
		Assert.NotSame(shader, App.Graphics.Shaders.Load(path));
		// Reading the shader back from object text resolves to the same cached instance.
		Assert.Same(shader, SpriteTests.RoundTrip(shader, out _));
	}

	[Fact]
	public void RenderStateModesRoundTripByNameOrByTheirFields()
	{
		var blend = new TargetBlendMode(BlendFactor.InverseDestAlpha, BlendFactor.DestColor, BlendOperator.Max, BlendFactor.Zero, BlendFactor.One, BlendOperator.SubtractDestFromSource);
		var stencil = new StencilBufferMode(0x0F, 0xF0, 3, StencilComparison.GreaterOrEqual, StencilModification.Invert);

		Assert.Equal(blend, SpriteTests.RoundTrip(blend, out _));
		Assert.Equal(stencil, SpriteTests.RoundTrip(stencil, out _));
		// A named blend mode is written by its name, while the custom modes above go through their
		// fields.
		Assert.Equal(TargetBlendMode.Multiply, SpriteTests.RoundTrip(TargetBlendMode.Multiply, out string text));
		Assert.Contains("Multiply", text);
		Assert.Equal(DepthBufferMode.TestOnly, SpriteTests.RoundTrip(DepthBufferMode.TestOnly, out _));
	}

	[Fact]
	public void GraphicsListKeepsItsOrderThroughInsertRemoveReplaceAndGrowth()
	{
		var gfx = new CaptureGraphics();
		using var list = new GraphicsList<Quad>(gfx, 2, PerformanceMode.Dynamic);
		Quad Q(float x) => new(new Rect(x, 0, 1, 1));
		float[] Xs() => Enumerable.Range(0, list.Count).Select(i => list[i].V1.Location.X).ToArray();

		// With an initial size of 2 the list must grow. Traced: 1,2,3, then 0,1,2,3, then
		// RemoveAt(2) gives 0,1,3, ReplaceRange gives 0,5,6,7,3, and InsertRange at 4 gives
		// 0,5,6,7,8,9,3.
		list.AddRange(Q(1), Q(2), Q(3));
		list.Insert(0, Q(0));
		list.RemoveAt(2);
		list.ReplaceRange(1, 1, [Q(5), Q(6), Q(7)]);
		list.InsertRange(4, [Q(8), Q(9)]);
		Assert.Equal([0f, 5, 6, 7, 8, 9, 3], Xs());

		// Drawing from index 1 for 3 quads submits only the elements at 1, 2 and 3.
		list.Draw(gfx, 1, 3);
		Assert.Equal([5f, 6, 7], gfx.Quads.Select(q => q.V1.Location.X));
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
		// Quad i starts at angle i·π/4 on the unit circle, its U runs from i/8 to (i+1)/8, and V
		// is 1 at its third vertex. InnerRadius and Thickness go to shader constants, not to the
		// vertex positions.
		for (int i = 0; i < 8; i++)
		{
			float angle = i * MathF.PI / 4;
			Assert.Equal(MathF.Cos(angle), quads[i].V1.Location.X, 4);
			Assert.Equal(MathF.Sin(angle), quads[i].V1.Location.Y, 4);
			Assert.Equal(i / 8f, quads[i].V1.TextureUV.X, 4);
			Assert.Equal((i + 1) / 8f, quads[i].V4.TextureUV.X, 4);
			Assert.Equal(new Vector2(i / 8f, 1), quads[i].V3.TextureUV);
		}

		// Changing QuadCount changes the number of quads the next draw emits.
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

		// Each node gets its own draw call: the dynamic node's quad with the node's transform in
		// force and its ColorScale in the vertex colour, then the static node's batch with the
		// identity transform.
		Assert.Equal(2, gfx.Draws.Count);
		Assert.Equal(Matrix.Scaling(2, 2, 1), gfx.Draws[0].Transform);
		Assert.Equal(new Color(1, 0.5f, 1, 1), gfx.Draws[0].Quads[0].V1.Color);
		// The two static quads share a material and settings, so they are one batch.
		Assert.Equal(2, gfx.Draws[1].Quads.Length);
		Assert.Equal(Matrix.Identity, gfx.Draws[1].Transform);

		// Once QuadRefModified reports the edit, the next draw shows the new y of 9 in the static
		// batch.
		c.GetQuadRef().SetPosition(new Rect(0, 9, 1, 1), 0);
		c.QuadRefModified();
		gfx.Draws.Clear();
		root.Draw(gfx);
		Assert.Equal(9f, gfx.Draws[1].Quads[1].V1.Location.Y);
	}

	[Theory]
	[InlineData(20, new[] { 2, 1 })] // the third quad joins the first batch: it overlaps nothing between
	[InlineData(3, new[] { 1, 1, 1 })] // it overlaps the second quad, so it must be drawn after it
	public void StaticQuadJoinsAnEarlierBatchOfItsMaterialOnlyOverNothingItOverlaps(float thirdX, int[] batches)
	{
		var gfx = new CaptureGraphics();
		Texture t1 = gfx.Textures.Create(new IntVector2(2, 2), 1), t2 = gfx.Textures.Create(new IntVector2(2, 2), 1);
		using var root = new RenderTreeRoot();
		var node = new InternalNode { PerformanceMode = RenderPerformanceMode.Static };
		// The quads are 5 wide, so the second spans x 2 to 7: a third quad at x 3 overlaps it, one
		// at x 20 does not.
		foreach (var (tex, x) in new[] { (t1, 0f), (t2, 2f), (t1, thirdX) })
		{
			var quad = new QuadNode { Texture = tex };
			quad.GetQuadRef() = new Quad(new Rect(x, 0, 5, 5));
			node.Add(quad);
		}
		root.Add(node);

		root.Draw(gfx);

		Assert.Equal(batches, gfx.Draws.Select(d => d.Quads.Length));
	}
}
