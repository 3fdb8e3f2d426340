/*
 * Produces key-repeat style pulses from a stream of times. The first Tick after construction or
 * Reset only records a baseline. The next true comes once InitialInterval has passed, and later
 * ones come every RepeatInterval. With intervals 0.5 and 0.1, ticks at 0, 0.3, 0.5 and 0.6 return
 * false, false, true, true.
 */
namespace Ixmeno.Timing;

public class Repeater
{
    Time _lastTime;
    bool _doReset = true;
    bool _initTick = true;

    public Time InitialInterval
    {
        get;
        set;
    }

    public Time RepeatInterval
    {
        get;
        set;
    }

    public Repeater(Time initInterval, Time repeatInterval)
    {
        InitialInterval = initInterval;
        RepeatInterval = repeatInterval;
    }

    public bool Tick(Time time)
    {
        if (_doReset)
        {
            _lastTime = time;
            _doReset = false;
            return false;
        }

        if (_initTick)
        {
            if (time >= _lastTime + InitialInterval)
            {
                // The mark becomes the tick's own time, not the due time, so lateness on one pulse
                // delays the pulses after it.
                _lastTime = time;
                _initTick = false;
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            if (time >= _lastTime + RepeatInterval)
            {
                _lastTime = time;
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public void Reset()
    {
        _doReset = true;
        _initTick = true;
        _lastTime = Time.Zero;
    }
}
