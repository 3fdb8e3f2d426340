/*
 * Records nested, named timing samples for one frame at a time and keeps the finished frame for
 * readers. Calls must run BeginFrame, then matched BeginSample/EndSample pairs, then EndFrame.
 * EndFrame swaps the two sample lists, so GetLastFrameProfilingInfo reads the completed frame
 * while the next one is recorded. Calls to the recording methods are removed unless the PROFILER
 * symbol is defined. The stopwatch is stopped while each sample is booked, so that bookkeeping is
 * left out of the timings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace Ixmeno.Developer.Profiling
{
	/// <summary>
	/// A simple, hierchical profiler.
	/// </summary>
	public static class Profiler
	{
		private static readonly Stopwatch _stopwatch = new Stopwatch();
		private static List<Sample> _currentSamples = new List<Sample>();
		private static List<Sample> _prevFrameSamples = new List<Sample>();
		private static readonly Stack<Sample> _sampleStack = new Stack<Sample>();
		private static bool _frameStarted;
		private static TimeSpan _totalPrevFrameTime;

		/// <summary>
		/// Gets profiler samples from the last frame that was profiled.
		/// </summary>
		/// <param name="samples">The samples.</param>
		/// <param name="totalFrameTime">The overall frame time.</param>
		public static void GetLastFrameProfilingInfo(Queue<Sample> samples, out TimeSpan totalFrameTime)
		{
			if (samples == null) throw new ArgumentNullException(nameof(samples));

			// Samples are appended to whatever the caller's queue already holds; parents come
			// before their children because samples are listed in BeginSample order.
			for (int i = 0; i < _prevFrameSamples.Count; i++)
				samples.Enqueue(_prevFrameSamples[i]);

			totalFrameTime = _totalPrevFrameTime;
		}

		[System.Diagnostics.Conditional("PROFILER")]
		public static void BeginFrame()
		{
			if (_frameStarted)
				throw new InvalidOperationException("Frame has already begun.");

			_frameStarted = true;

			// Restart resets the elapsed time to zero, so every sample time is an offset from the
			// start of the frame.
			_stopwatch.Restart();
		}

		[System.Diagnostics.Conditional("PROFILER")]
		public static void EndFrame()
		{
			if (!_frameStarted)
				throw new InvalidOperationException("Frame has not begun.");
			// Throwing here leaves _frameStarted true, so the following BeginFrame throws as well.
			if (_sampleStack.Count > 0)
				throw new InvalidOperationException("Too many BeginSample() calls made without enough EndSample() calls to match.");

			_stopwatch.Stop();
			_totalPrevFrameTime = _stopwatch.Elapsed;
			// Swap samples
			var temp = _currentSamples;
			_currentSamples = _prevFrameSamples;
			_prevFrameSamples = temp;
			_currentSamples.Clear();

			_frameStarted = false;
		}

		[System.Diagnostics.Conditional("PROFILER")]
		public static void BeginSample(string name, Graphics.Color? color = null)
		{
			// Calls outside a frame or while paused are ignored; an EndSample skipped this way
			// leaves its sample on the stack, so EndFrame then throws.
			if (!_stopwatch.IsRunning) return;
			_stopwatch.Stop();
			try
			{
				if (name == null) throw new ArgumentNullException(nameof(name));

				// With no color given, a sample takes its parent's colour, or white at the top
				// level.
				Graphics.Color finalColor = color ?? (_sampleStack.Count > 0 ? _sampleStack.Peek().Color : Graphics.Color.White);
				var parent = _sampleStack.Count > 0 ? _sampleStack.Peek() : null;
				var sample = new Sample(parent, _stopwatch.Elapsed, name, finalColor);
				_sampleStack.Push(sample);
				_currentSamples.Add(sample);
			}
			finally
			{
				// Restarts the clock even when a null name throws, so an exception does not freeze
				// the frame timer.
				_stopwatch.Start();
			}
		}

		[System.Diagnostics.Conditional("PROFILER")]
		public static void EndSample()
		{
			if (!_stopwatch.IsRunning) return;
			_stopwatch.Stop();
			try
			{
				if (_sampleStack.Count == 0)
					throw new InvalidOperationException("Too many calls to EndSample().");
				var curSample = _sampleStack.Pop();
				curSample.EndTime = _stopwatch.Elapsed;
			}
			finally
			{
				_stopwatch.Start();
			}
		}

		[System.Diagnostics.Conditional("PROFILER")]
		public static void PauseProfiling()
		{
			// Paused time is left out of the frame total and the sample times, and Begin/EndSample
			// are ignored until ResumeProfiling.
			_stopwatch.Stop();
		}

		[System.Diagnostics.Conditional("PROFILER")]
		public static void ResumeProfiling()
		{
			_stopwatch.Start();
		}
	}
}
