using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.Graphics;

namespace Ixmeno.Developer.Profiling;

/// <summary>
/// Shows the last profiled frame: its total time on the first row, then one bar per sample, placed
/// across the width by its start and end in the frame and one row further down per nesting level.
/// </summary>
internal class ProfilerWindow : WindowBox
{
	private const float RowHeight = 20;

	private readonly Widget _renderWidget;
	private readonly Queue<Sample> _samples = new();

	public ProfilerWindow()
	{
		Size = new Vector2(400, 300);
		TitleText = "Profiler";

		_renderWidget = new Widget();
		_renderWidget.Height = RowHeight;
		_renderWidget.PercentileWidth = 100;
		_renderWidget.Components.Add(new WidgetDelegatedRenderer(OnRender, _renderWidget));
		AddChild(_renderWidget);
	}

	private void OnRender(Graphics.GraphicsManager gfx, IntRect pixelRect, Rect uiScreenRect, Graphics.Color colorScale)
	{
		_samples.Clear();
		Profiler.GetLastFrameProfilingInfo(_samples, out var totalFrameTime);
		double totalTicks = totalFrameTime.Ticks;

		using (gfx.PushClipperIntersect(pixelRect))
		{
			Graphics.Text.Font.Default.DrawText(App.Graphics, $"Frame: {totalFrameTime.TotalMilliseconds:0.000} ms", uiScreenRect.TopLeftCorner, Graphics.Color.White, default, 12, 1f, Graphics.Text.FontStyle.Regular, 0);

			int maxDepth = 0;
			foreach (var sample in _samples)
			{
				int depth = 0;
				for (var parent = sample.Parent; parent != null; parent = parent.Parent)
					depth++;
				maxDepth = Math.Max(maxDepth, depth + 1);

				// A frame of zero length draws every sample at the left edge.
				float t1 = totalTicks > 0 ? (float)(sample.StartTime.Ticks / totalTicks) : 0;
				float t2 = totalTicks > 0 ? (float)(sample.EndTime.Ticks / totalTicks) : 0;
				float top = uiScreenRect.Top + (depth + 1) * RowHeight;
				var rect = Rect.FromEdges(Mathx.Lerp(uiScreenRect.Left, uiScreenRect.Right, t1), top, Mathx.Lerp(uiScreenRect.Left, uiScreenRect.Right, t2), top + RowHeight);
				App.Graphics.SetToMaterial(null);
				App.Graphics.Draw(new Graphics.Quad(rect, sample.Color * colorScale));
				Graphics.Text.Font.Default.DrawText(App.Graphics, $"{sample.Name} ({(sample.EndTime - sample.StartTime).TotalMilliseconds:0.000} ms)", rect.TopLeftCorner, Graphics.Color.White, default, 12, 1f, Graphics.Text.FontStyle.Regular, 0);
			}

			// The widget grows to hold every row; the 1 unit tolerance stops it from resizing every
			// frame over float noise.
			float height = (maxDepth + 1) * RowHeight;
			if (Mathx.Abs(height - _renderWidget.Height) > 1f)
				_renderWidget.Height = height;
		}
	}
}
