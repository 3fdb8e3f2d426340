/*
 * Keeps a game clock that moves only when told to. Advance adds a scaled, clamped step unless
 * Paused is set, and SetTime jumps straight to a given value. Both push the new Time into the task
 * queue that UntilTime and UntilElapsed wait on.
 */
using Ixmeno.Async;

namespace Ixmeno.Timing;

public class Clock : IDisposable
{
    readonly UntilValueTaskQueue<Time> _tasks = new();

    public Time Time { get; private set; }

    public Time DeltaTime { get; private set; }

    public Time MaxDeltaTime
    {
        get;
        set;
    } = (Time)float.PositiveInfinity;

    public float ScaleFactor
    {
        get;
        set;
    } = 1;

    public bool Paused
    {
        get;
        set;
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    { }

    public void Advance(Time rawDeltaTime)
    {
        if (!Paused)
        {
            // Scaling comes before clamping: a raw step of 0.1 at ScaleFactor 2 with MaxDeltaTime
            // 0.15 gives 0.15.
            DeltaTime = (Time)Mathx.Min((double)rawDeltaTime * ScaleFactor, (double)MaxDeltaTime);
            Time += DeltaTime;

            _tasks.Value = Time;
        }
        else
        {
            // While paused, Time and the task queue stay as they are and only DeltaTime drops to
            // zero.
            DeltaTime = Time.Zero;
        }
    }

    public void SetTime(Time time)
    {
        // The delta is the jump itself, so moving from 5 back to 3 gives -2. Neither Paused nor
        // ScaleFactor applies to SetTime.
        SetTime(time, time - Time);
    }

    public void SetTime(Time time, Time deltaTime)
    {
        DeltaTime = deltaTime;
        Time = time;

        _tasks.Value = time;
    }

    public virtual string GetDebugText()
    {
        return $"{GetType().Name}\n" +
               $"  time: {Time}\n";
    }

    public Task UntilTime(Time time)
    {
        return _tasks.UntilValue(time);
    }

    public Task UntilElapsed(Time elapsed)
    {
        return _tasks.UntilDelta(elapsed);
    }
}
