/*
 * Base class for a platform window. Subclasses implement the abstract properties and operations,
 * and report platform changes by calling the protected Invoke methods, which raise the public
 * events. The window also serves as an IRectProvider whose screen rectangle sits at the origin
 * with the window's Size. That rectangle is refreshed in AfterWindowCreated and whenever
 * ResizedOrModeChanged fires. RunGameLoop pulls frames from an iterator, paces them to FpsLimit
 * with a RealTimeClock, and calls HandleEvents after each one.
 */
using System.ComponentModel;
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Timing;

namespace Ixmeno.Windows;

public abstract class Window : IDisposable , IRectProvider
{
    public event EventHandler<EventArgs>? ResizedOrModeChanged;
    public event EventHandler<EventArgs>? Minimized;
    public event EventHandler<EventArgs>? Restored;
    public event EventHandler<CancelEventArgs>? Closing;
    public event EventHandler<EventArgs>? Closed;
    public event EventHandler<EventArgs>? Activated;
    public event EventHandler<EventArgs>? Deactivated;
    public event EventHandler<DragEventArgs>? DragEnter;
    public event EventHandler<DragEventArgs>? DragOver;
    public event EventHandler<DragEventArgs>? DragDrop;
    public event EventHandler<EventArgs>? DragLeave;

    /// <summary>
    /// Frames per second for RunGameLoop; zero or below means no limit.
    /// </summary>
    public float FpsLimit
    {
        get;
        set;
    }

    public abstract IntVector2 WindowedSize
    {
        get;
        set;
    }

    public abstract IntVector2 WindowedLocation
    {
        get;
        set;
    }

    public abstract string Caption
    {
        get;
        set;
    }

    public abstract WindowMode WindowMode
    {
        get;
        set;
    }

    public abstract AntialiasMode AntialiasMode
    {
        get;
        set;
    }

    public abstract ScreenMode FullScreenMode
    {
        get;
        set;
    }

    public abstract VSyncMode VSync
    {
        get;
        set;
    }

    public abstract IntVector2 Size
    {
        get;
        set;
    }

    public abstract int AdapterIndex
    {
        get;
    }

    public abstract int MonitorIndex
    {
        get;
        set;
    }

    public abstract bool IsFocused
    {
        get;
    }

    public abstract bool IsMinimized
    {
        get;
        set;
    }

    public abstract bool IsMaximized
    {
        get;
        set;
    }

    public abstract bool IsClosed
    {
        get;
    }

    public abstract IntVector2 MinWholeWindowSize
    {
        get;
        set;
    }

    public abstract IntVector2 MaxWholeWindowSize
    {
        get;
        set;
    }

    public abstract CursorManager Cursors
    {
        get;
    }

    private readonly SimpleRectProvider _rectProvider;

    Rect IRectProvider.ScreenRect
    {
        get
        {
            return _rectProvider.ScreenRect;
        }
    }

    event EventHandler<RectEventArgs>? IRectProvider.ScreenRectChanged
    {
        add
        {
            _rectProvider.ScreenRectChanged += value;
        }
        remove
        {
            _rectProvider.ScreenRectChanged -= value;
        }
    }

    event EventHandler<RectEventArgs>? IRectProvider.ScreenRectLocationChanged
    {
        add
        {
            _rectProvider.ScreenRectLocationChanged += value;
        }
        remove
        {
            _rectProvider.ScreenRectLocationChanged -= value;
        }
    }

    event EventHandler<RectEventArgs>? IRectProvider.ScreenRectSizeChanged
    {
        add
        {
            _rectProvider.ScreenRectSizeChanged += value;
        }
        remove
        {
            _rectProvider.ScreenRectSizeChanged -= value;
        }
    }

    protected Window()
    {
        _rectProvider = new SimpleRectProvider(Rect.Zero, this);
        // Subscribed in the base constructor, before any subclass constructor runs, so a subclass
        // that raises the event while constructing already updates the rectangle.
        ResizedOrModeChanged += delegate
        {
            _rectProvider.ScreenRect = new Rect(Vector2.Zero, Size);
        };
    }

    public abstract void Close();

    public abstract MonitorInfo[] GetAvailableMonitors();

    public abstract ScreenMode[] GetMonitorScreenModes(int monitorIndex);

    public ScreenMode[] GetMonitorScreenModes()
    {
        return GetMonitorScreenModes(MonitorIndex);
    }

    public abstract IntRect GetMonitorDesktopBounds(int monitorIndex);

    public IntRect GetMonitorDesktopBounds()
    {
        return GetMonitorDesktopBounds(MonitorIndex);
    }

    public abstract void FlashNotif();

    public abstract string GetDebugText();

    public virtual void RunGameLoop(string[] args, IEnumerable<ApplicationMainIterationResult> iterator)
    {
        ArgumentNullException.ThrowIfNull(iterator);

        // Disposed when the loop ends, which stops its stopwatch.
        using var clock = new RealTimeClock();

        // Time still owed to the frame limit, carried across frames. Sleeping past it leaves a
        // negative value that shortens the next frame's wait.
        var diff = 0f;

        foreach (var result in iterator)
        {
            // Measures the time since the last clock read, which covers this frame's work,
            // including the iterator's step and the previous HandleEvents.
            clock.AdvanceRealTime();

            var secondsPerFrame = FpsLimit > 0 ? 1f / FpsLimit : 0f;
            // At FpsLimit 50 the frame budget is 0.02 s. A frame that took 0.012 s adds 0.008 s to
            // diff, while a slower frame adds nothing.
            var fpsDelay = Mathx.Max((float)((Time)secondsPerFrame - clock.DeltaTime), 0f);
            diff += fpsDelay;

            // Sleeps in 1 ms steps, subtracting each measured step, until the owed time is used
            // up. A sleep that runs longer than 1 ms is captured by the measurement.
            while (diff > 0f)
            {
                Thread.Sleep(1);
                clock.AdvanceRealTime();

                diff = (float)((Time)diff - clock.DeltaTime);
            }

            // Runs after pacing, so the time spent handling events falls into the next frame's
            // measurement.
            HandleEvents();
        }
    }

    void IDisposable.Dispose()
    {
        // Reached only through IDisposable, for example in a using statement; it just calls Close.
        Close();
    }

    protected void AfterWindowCreated()
    {
        // Sets the rectangle once the platform window exists, without raising
        // ResizedOrModeChanged.
        _rectProvider.ScreenRect = new Rect(Vector2.Zero, Size);
    }

    protected virtual void HandleEvents()
    { }

    protected void InvokeResizedOrModeChanged()
    {
        ResizedOrModeChanged?.Invoke(this, EventArgs.Empty);
    }

    protected void InvokeMinimized()
    {
        Minimized?.Invoke(this, EventArgs.Empty);
    }

    protected void InvokeRestored()
    {
        Restored?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns true when a Closing handler set Cancel; with no handlers, the close is never
    /// cancelled.
    /// </summary>
    protected bool InvokeClosing()
    {
        if (Closing != null)
        {
            var e = new CancelEventArgs();
            Closing(this, e);
            return e.Cancel;
        }
        else
        {
            return false;
        }
    }

    protected void InvokeClosed()
    {
        Closed?.Invoke(this, EventArgs.Empty);
    }

    protected void InvokeActivated()
    {
        Activated?.Invoke(this, EventArgs.Empty);
    }

    protected void InvokeDeactivated()
    {
        Deactivated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// accept is false unless a DragEnter handler sets Accept. DragOver and DragDrop pass fresh
    /// args and ignore Accept.
    /// </summary>
    protected void InvokeDragEnter(string text, out bool accept)
    {
        if (DragEnter != null)
        {
            var args = new DragEventArgs(text);
            DragEnter(this, args);
            accept = args.Accept;
        }
        else
        {
            accept = false;
        }
    }

    protected void InvokeDragOver(string text)
    {
        DragOver?.Invoke(this, new DragEventArgs(text));
    }

    protected void InvokeDragDrop(string text)
    {
        DragDrop?.Invoke(this, new DragEventArgs(text));
    }

    protected void InvokeDragLeave()
    {
        DragLeave?.Invoke(this, EventArgs.Empty);
    }
}
