/*
 * Turns variable frame time into whole fixed steps. Advance adds frame time to AccumulatedTime,
 * then moves LogicalTime forward by Interval while a full step still fits. For each step that
 * UpdateFilter lets through, it runs the action, bumps the counter behind UntilFixedUpdate and
 * raises FixedUpdate.
 */
using Ixmeno.Async;

namespace Ixmeno.Timing;

public class FixedUpdater
{
    readonly UntilValueTaskQueue<int> _fixedUpdateTasks = new();

    public event EventHandler<EventArgs>? FixedUpdate;

    public Time Interval
    {
        get;
        set;
    }

    public int FixedUpdateCount
    {
        get;
        set;
    }

    public Time AccumulatedTime
    {
        get;
        set;
    }

    public Time LogicalTime
    {
        get;
        set;
    }

    public Time NextLogicalTime
    {
        get
        {
            return LogicalTime + Interval;
        }
    }

    public float TValue
    {
        get
        {
            return Mathx.InverseLerp((float)LogicalTime, (float)NextLogicalTime, (float)AccumulatedTime);
        }
    }

    public Predicate<FixedUpdater>? UpdateFilter
    {
        get;
        set;
    }

    public FixedUpdater(Time interval)
    {
        Interval = interval;
    }

    public int Advance(Time deltaTime, Action? action = null)
    {
        AccumulatedTime += deltaTime;
        return Advance(action);
    }

    public int Advance(Action? action = null)
    {
        var count = 0;
        // With Interval 0.1, LogicalTime 0 and AccumulatedTime 0.25, this runs twice and leaves
        // LogicalTime at 0.2; the 0.05 remainder waits for later calls.
        while (NextLogicalTime <= AccumulatedTime)
        {
            // LogicalTime moves even when the filter rejects the step, so a rejected step is
            // dropped rather than retried, and it is not counted.
            LogicalTime += Interval;
            if (UpdateFilter == null || UpdateFilter(this))
            {
                action?.Invoke();

                _fixedUpdateTasks.Value++;
                FixedUpdate?.Invoke(this, EventArgs.Empty);
                count++;

                ++FixedUpdateCount;
            }
        }
        return count;
    }

    public void Reset()
    {
        // Drops any backlog, so no step is due until another full Interval accumulates.
        LogicalTime = AccumulatedTime;
    }

    public Task UntilFixedUpdate(int count = 1)
    {
        return _fixedUpdateTasks.UntilDelta(count);
    }
}
