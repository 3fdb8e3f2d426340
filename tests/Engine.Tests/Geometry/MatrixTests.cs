/*
 * Tests the geometry Matrix two ways. The 2D scale-rotate-translate matrices are checked against
 * their built inverses, the general Invert and plain vector arithmetic. Their TransformShape
 * overloads are checked on rotated rects, sectors and rects. ProjectionTests checks that the
 * orthographic projection sends pixel coordinates to the same screen pixels and back. NearIdentity
 * is the shared check for products that should cancel out.
 */
using Ixmeno.Geometry;
using Xunit;
using Vector3 = Ixmeno.Graphics.Vector3;

namespace Ixmeno.Tests.Geometry;

public class MatrixTests
{
	static void NearIdentity(Matrix m)
	{
		float[] got = [m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44];
		// Row-major flattening puts M11, M22, M33 and M44 at indexes 0, 5, 10 and 15, so i % 5 ==
		// 0 picks exactly the diagonal entries that must be 1.
		for (int i = 0; i < 16; i++)
			Assert.Equal(i % 5 == 0 ? 1f : 0f, got[i], 0.0001f);
	}

	/// <summary>
	/// A negative scale component mirrors the matrix, so the second case checks that inversion and
	/// point mapping still hold for a mirrored, unequal scale.
	/// </summary>
	[Theory]
	[InlineData(2f, 0.5f, 0.7f)]
	[InlineData(-1.5f, 1.5f, -2.5f)] // mirrored
	public void Transformation2DScalesRotatesThenMovesAndInverts(float sx, float sy, float rotation)
	{
		var scale = new Vector2(sx, sy);
		var location = new Vector2(3, -4);
		var m = Matrix.Transformation2D(scale, rotation, location);
		var inverse = Matrix.InverseTransformation2D(scale, rotation, location);
		// Both orders of the product must cancel, and the general Invert must agree with the
		// separately built inverse.
		NearIdentity(m * inverse);
		NearIdentity(inverse * m);
		NearIdentity(m.Invert() * m);
		var p = new Vector2(1.25f, -0.5f);
		// TransformPoint must equal scaling, then turning about the origin, then adding the
		// location; TransformOffset must leave out the location.
		Assert.True(m.TransformPoint(p).DistanceTo((p * scale).RotateAroundOrigin(rotation) + location) < 1e-4f);
		Assert.True(m.TransformOffset(p).DistanceTo((p * scale).RotateAroundOrigin(rotation)) < 1e-4f);
	}

	[Fact]
	public void TransformShapeMovesRotRectsSectorsAndRects()
	{
		// Uniform scale, mirrored in x: shapes keep their kind.
		var m = Matrix.Transformation2D(new Vector2(-2, 2), 0.6f, new Vector2(1, 2));
		var rr = new RotRect(new Vector2(1, -1), new Vector2(2, 1), new Direction(0.4f));
		var moved = m.TransformShape(rr);
		Vector2[] corners = [moved.Corner1, moved.Corner2, moved.Corner3, moved.Corner4];
		foreach (var c in new[] { rr.Corner1, rr.Corner2, rr.Corner3, rr.Corner4 })
			Assert.Contains(corners, k => k.DistanceTo(m.TransformPoint(c)) < 1e-4f);
		// Sample points at angle 0.3 + t and distance 2t, with t from 0.05 to 0.95, stay inside
		// the source sector, so their images must lie in the transformed one.
		var sector = new Sector(0, 0, 2, new Direction(0.3f), new Angle(1f));
		var movedSector = m.TransformShape(sector);
		for (float t = 0.05f; t < 1f; t += 0.1f)
			Assert.True(movedSector.Contains(m.TransformPoint(Vector2.FromAngle(0.3f + t) * 2 * t)));
		// The scale magnitude 2 doubles the radius from 2 to 4; the minus sign on x only mirrors
		// the sector.
		Assert.Equal(4f, movedSector.Circle.Radius, 0.0001f);
		// A Rect cannot carry the turn, so it comes back as the bounding rect of the turned one.
		var rect = new Rect(0, 0, 2, 1);
		var bounds = m.TransformShape(rect);
		// The IShape overload keeps the turn as a RotRect, so the Rect overload's answer must
		// equal that RotRect's bounding rect.
		Assert.Equal(m.TransformShape((IShape)rect) is RotRect turned ? turned.BoundingRect : default, bounds);
	}
}

/// <summary>
/// The App collection is needed because the test reads App.Graphics and pushes a transform onto it.
/// </summary>
[Collection("App")]
public class ProjectionTests
{
	[Fact]
	public void ProjectionOrthographicIsTheInverseOfThePixelMapping()
	{
		var size = App.Graphics.CurrentRenderSize;
		// The pushed projection applies only inside the using block.
		using (App.Graphics.PushTransform(Matrix.ProjectionOrthographic(App.Graphics)))
		{
			// The two corners of the render area and one interior point, a quarter across and
			// three quarters down, must each map to the same screen pixel and back within 0.01.
			foreach (var pixel in new[] { new Vector3(0, 0, 0), new Vector3(size.X, size.Y, 0), new Vector3(size.X / 4f, size.Y * 0.75f, 0) })
			{
				var screen = App.Graphics.WorldPointToScreenPoint(pixel);
				Assert.Equal(pixel.X, screen.X, 0.01f);
				Assert.Equal(pixel.Y, screen.Y, 0.01f);
				var back = App.Graphics.ScreenPointToWorldPoint(screen);
				Assert.Equal(pixel.X, back.X, 0.01f);
				Assert.Equal(pixel.Y, back.Y, 0.01f);
			}
		}
	}
}
