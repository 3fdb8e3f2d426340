/*
 * Drives the Clock from a Stopwatch started at construction. Each AdvanceRealTime feeds it the
 * wall time since the previous mark. ResetThisFrameElapsedTime moves that mark to now, so the time
 * in between is never counted.
 */
using System.Diagnostics;
using Ixmeno.Performance;

namespace Ixmeno.Timing;

public class RealTimeClock : Clock
{
    TimeSpan _lastStopwatchTime;

    readonly Stopwatch _stopwatch;
    readonly LockObject _lockObj = new();

    bool _disposed;

    public RealTimeClock()
    {
        _stopwatch = Stopwatch.StartNew();
        _lastStopwatchTime = _stopwatch.Elapsed;
    }

    protected override void Dispose(bool disposing)
    {
        lock (_lockObj)
        {
            if (!_disposed)
            {
                // Dispose can run more than once; the lock and the flag stop the stopwatch only on
                // the first call.
                if (disposing)
                    _stopwatch.Stop();

                _disposed = true;
            }
        }
        base.Dispose(disposing);
    }

    public void AdvanceRealTime()
    {
        var stopwatchTime = _stopwatch.Elapsed;
        Advance((Time)(stopwatchTime - _lastStopwatchTime));
        _lastStopwatchTime = stopwatchTime;
    }

    public void ResetThisFrameElapsedTime()
    {
        _lastStopwatchTime = _stopwatch.Elapsed;
    }
}
