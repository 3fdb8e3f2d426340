/*
 * Draws a timeline of the parallel job system's last profiled run. Each task is drawn as
 * translucent bands across the full height, and each thread gets a row with its active span and
 * its job intervals. Activating the window sets FastParallel.EnableProfiling to true and
 * deactivating it sets it to false, and the PAUSE check toggle also writes that flag. Every time
 * is placed on the x axis as a fraction of the total run time from GetProfilerResults. The "+" and
 * "-" buttons double or halve the drawing widget's width, and its height is refitted to the thread
 * count on every render.
 */
using System;

using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.Components;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Performance;
using Ixmeno.Pooling;

namespace Ixmeno.Developer.Profiling
{
	internal class FastParallelProfilerWindow : WindowBox
	{
		/// <summary>
		/// Hosts the timeline drawing; its PercentileWidth acts as the zoom level and OnRender
		/// resizes its Height to fit the thread rows.
		/// </summary>
		private readonly Widget _renderWidget;

		public FastParallelProfilerWindow()
		{
			this.Size = new Vector2(400, 300);
			this.TitleText = "FastParallel Profiler";

			var pauseToggle = new ToggleButton(ToggleButton.Style.Check);
			pauseToggle.Text = "PAUSE";
			pauseToggle.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
			pauseToggle.DockMode = DockMode.Right;
			// Selecting PAUSE sets EnableProfiling to false and deselecting sets it to true;
			// OnActivated writes the same flag, so reactivating the window turns profiling back on
			// even while PAUSE is checked.
			pauseToggle.Selected += (a, b) => { FastParallel.EnableProfiling = false; };
			pauseToggle.Deselected += (a, b) => { FastParallel.EnableProfiling = true; };
			this.TitleBox.DockedChildren.Add(pauseToggle);

			_renderWidget = new Widget();
			_renderWidget.Height = 100;
			_renderWidget.PercentileWidth = 100;
			_renderWidget.Components.Add(new WidgetDelegatedRenderer(this.OnRender, _renderWidget));
			this.AddChild(_renderWidget);

			var zoomInBtn = new Button();
			zoomInBtn.Text = "+";
			zoomInBtn.Width = 32;
			zoomInBtn.DockMode = DockMode.Right;
			// Doubles the current anchor width and converts it back to a percentage, e.g. an
			// anchor width of 1 becomes PercentileWidth 200.
			zoomInBtn.Clicked += (a, b) => { _renderWidget.PercentileWidth = _renderWidget.AnchorRect.Width * 2 * 100; };
			this.TitleBox.DockedChildren.Add(zoomInBtn);

			var zoomOutBtn = new Button();
			zoomOutBtn.Text = "-";
			zoomOutBtn.Width = 32;
			zoomOutBtn.DockMode = DockMode.Right;
			// Halves the width the same way, e.g. an anchor width of 2 becomes PercentileWidth
			// 100.
			zoomOutBtn.Clicked += (a, b) => { _renderWidget.PercentileWidth = _renderWidget.AnchorRect.Width * 0.5f * 100; };
			this.TitleBox.DockedChildren.Add(zoomOutBtn);

			this.Activated += OnActivated;
			this.Deactivated += OnDeactivated;
		}

		private static void OnActivated(object? sender, EventArgs e)
		{
			FastParallel.EnableProfiling = true;
		}

		private static void OnDeactivated(object? sender, EventArgs e)
		{
			FastParallel.EnableProfiling = false;
		}

		private void OnRender(Graphics.GraphicsManager gfx, IntRect pixelRect, Rect uiScreenRect, Graphics.Color colorScale)
		{
			// Declared before the local function so it can be captured; it is assigned from
			// GetProfilerResults before the first interval is drawn.
			double totalNS;

			// Helper: add horizontal interval
			void AddHorizontalInterval(TimeSpan startTime, TimeSpan endTime, float top, float bottom, Graphics.Color c, string? text = null)
			{
				// Turns each time into a 0..1 fraction of the whole run and then into an x between
				// the rect edges; e.g. with totalNS of 10,000,000, a start of 2,500,000 ns gives
				// t1 = 0.25, a quarter of the way across.
				float t1 = (float)Mathx.InverseLerp(0, totalNS, startTime.TotalNanoseconds);
				float t2 = (float)Mathx.InverseLerp(0, totalNS, endTime.TotalNanoseconds);
				float x1 = Mathx.Lerp(uiScreenRect.Left, uiScreenRect.Right, t1);
				float x2 = Mathx.Lerp(uiScreenRect.Left, uiScreenRect.Right, t2);
				var rect = Rect.FromEdges(x1, top, x2, bottom);
				App.Graphics.SetToMaterial(null);
				App.Graphics.Draw(new Graphics.Quad(rect, c));

				if (text != null)
					Graphics.Text.Font.Default.DrawText(App.Graphics, text, rect.TopLeftCorner, Graphics.Color.White, default, 12, 1f, Graphics.Text.FontStyle.Regular, 0);
			}

			// Everything below is clipped to pixelRect, so bands of a zoomed-in widget that fall
			// outside the visible area are cut off.
			using (gfx.PushClipperIntersect(pixelRect))
			{
				// Main jobs
				FastParallel.GetProfilerResults(out var totalTime, out var taskList, out var threadCount);
				totalNS = totalTime.TotalNanoseconds;
				foreach (var task in taskList)
				{
					var taskColor = new Graphics.Color(1, 0, 0, 0.2f);
					var overheadColor = new Graphics.Color(1, 1, 1, 0.2f);
					var text = $"{task.Name}\n{task.JobCount} jobs (batch size: {task.BatchSize})";
					// Each task draws three spans: start and end in the overhead colour, and a middle
					// section in the task colour.
					AddHorizontalInterval(task.Start, task.Overhead1End, uiScreenRect.Top, uiScreenRect.Bottom, overheadColor, text);
					AddHorizontalInterval(task.Overhead1End, task.Overhead2Start, uiScreenRect.Top, uiScreenRect.Bottom, taskColor);
					AddHorizontalInterval(task.Overhead2Start, task.End, uiScreenRect.Top, uiScreenRect.Bottom, overheadColor);
				}

				// Thread activity
				using var r = TempFastRand.Alloc();
				// Thread rows start 40 units below the top, leaving space for the task labels, and
				// each row is 32 units tall.
				float threadTop = uiScreenRect.Top + 40;
				float threadBottom = threadTop + 32;
				for (int i = 0; i < threadCount; i++)
				{
					// Render thread name
					string name = i == 0 ? "Main Thread" : $"Helper #{i}";
					Graphics.Text.Font.Default.DrawText(App.Graphics, name, new Vector2(uiScreenRect.Left, threadTop), Graphics.Color.White, default, 12, 1, Graphics.Text.FontStyle.Regular);

					// Render thread activity
					FastParallel.GetProfilerThreadInfo(i, out var activeInterval, out var jobIntervals);
					// A 1-unit-tall white line along the top of the row marks the span in which
					// the thread was active.
					AddHorizontalInterval(activeInterval.Start, activeInterval.End, threadTop, threadTop + 1, Graphics.Color.White, null);

					for (int j = 0; j < jobIntervals.Count; j++)
					{
						var job = jobIntervals[j];
						var rc = r.Color();
						AddHorizontalInterval(job.Start, job.End, threadTop, threadBottom, rc, null);
					}

					threadTop += 32;
					threadBottom += 32;
				}

				// Update height if necessary
				float totalHeight = threadBottom - uiScreenRect.Top - 32;
				// The 1-unit tolerance keeps tiny float differences from resetting Height on every
				// render.
				if (Mathx.Abs(totalHeight - this._renderWidget.Height) > 1f)
					this._renderWidget.Height = totalHeight;
			}
		}
	}
}
