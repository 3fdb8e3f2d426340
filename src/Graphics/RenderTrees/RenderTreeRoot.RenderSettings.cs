using Ixmeno.Geometry;

namespace Ixmeno.Graphics.RenderTrees
{
	public partial class RenderTreeRoot
	{
		/// <summary>
		/// Combines a node's own settings into the current ones: its transform is applied before
		/// the current transform, colour scales multiply, and its clipper (in its children's space)
		/// is taken to pixels and intersected with the current clipper.
		/// </summary>
		private static void PushRenderSettings(ref InternalRenderSettings node, ref InternalRenderSettings cur)
		{
			cur.Transform = cur.Transform * node.Transform;
			cur.ColorScale = cur.ColorScale * node.ColorScale;
			if(node.Clipper is Rect clipper)
			{
				Span<Vector2> corners = stackalloc Vector2[]
				{
					new Vector2(clipper.Left, clipper.Top),
					new Vector2(clipper.Right, clipper.Top),
					new Vector2(clipper.Left, clipper.Bottom),
					new Vector2(clipper.Right, clipper.Bottom)
				};
				cur.Clipper = ClipBounds(GetBoundingRect(cur.Transform, corners), cur.Clipper);
			}
		}

		/// <summary>
		/// Gets the axis-aligned rectangle around the transformed points.
		/// </summary>
		internal static Rect GetBoundingRect(in Matrix transform, ReadOnlySpan<Vector2> points)
		{
			float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
			foreach(Vector2 point in points)
			{
				Vector2 p = transform.TransformPoint(point);
				left = MathF.Min(left, p.X);
				top = MathF.Min(top, p.Y);
				right = MathF.Max(right, p.X);
				bottom = MathF.Max(bottom, p.Y);
			}
			return Rect.FromEdges(left, top, right, bottom);
		}

		/// <summary>
		/// Intersects bounds with an optional clipper; with no overlap the result is an empty
		/// rectangle, which clips everything.
		/// </summary>
		internal static Rect ClipBounds(Rect bounds, Rect? clipper)
		{
			return clipper is Rect c ? (c.FindIntersection(bounds) ?? Rect.Zero) : bounds;
		}

		public partial struct InternalRenderSettings
		{
			/// <summary>
			/// Puts the settings on gfx: the transform on top of the transform saved when the tree
			/// began drawing, and the clipper, rounded out to whole pixels, within the saved clipper.
			/// </summary>
			public readonly void ApplyTo(GraphicsManager gfx)
			{
				gfx.Transform = gfx.BaseTransform * Transform;
				if(Clipper is Rect clipper)
				{
					IntRect pixels = IntRect.FromEdges((int)MathF.Floor(clipper.Left), (int)MathF.Floor(clipper.Top),
						(int)MathF.Ceiling(clipper.Right), (int)MathF.Ceiling(clipper.Bottom));
					gfx.Clipper = gfx.BaseClipper is IntRect baseClipper ? (baseClipper.FindIntersection(pixels) ?? IntRect.Zero) : pixels;
				}
				else
					gfx.Clipper = gfx.BaseClipper;
			}
		}
	}
}
