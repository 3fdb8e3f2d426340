/*
 * Implements Window with no real display. Every setting is a plain auto-property that stores what
 * it is given, there is one fixed 1024 x 768 monitor at 60 Hz, the window always reports focus,
 * and closing only sets a flag. Its nested cursor manager builds cursors that carry only a size
 * and their creation parameters. The constructor stores the given settings and then raises
 * ResizedOrModeChanged, which the base Window handles by setting its screen rectangle from Size.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.IO;

namespace Ixmeno.Windows.Null;

public class NullWindow : Window
{
    public class NullCursorManager : CursorManager
    {
        class NullCursor : Cursor
        {
            public NullCursor(IntVector2 size, CreationParameters createParams)
                : base(size, createParams)
            { }
        }

        public override Cursor CurrentCursor
        {
            get;
            set;
        }

        public override bool ShowCursor
        {
            get;
            set;
        } = true;

        public override float CursorScale
        {
            get;
            set;
        } = 1;

        public NullCursorManager()
        {
            // The Default OS cursor is created here, so CurrentCursor is set from the start and
            // the OS cursor cache already holds one entry.
            CurrentCursor = GetOSCursor(OSCursor.Default);
        }

        protected override Cursor CreateCursor(TextureData data, bool ownsData, AbsolutePath? filepath, IntVector2 hotSpot, float scale)
        {
            // The size is the pixel size times the scale, truncated: 15 x 15 pixels at scale 1.5
            // gives 22 x 22.
            return new NullCursor(new IntVector2((int)(data.PixelSize.X * scale), (int)(data.PixelSize.Y * scale)),
                new Cursor.CreationParameters(filepath, null, hotSpot, scale));
        }

        protected override Cursor CreateOSCursor(OSCursor osCursor)
        {
            // OS cursors get a fixed 32 x 32 size, no file, a zero hot spot and scale 1.
            return new NullCursor(new IntVector2(32, 32), new Cursor.CreationParameters(null, osCursor, IntVector2.Zero, 1));
        }
    }

    bool _closed;

    public override IntVector2 WindowedSize
    {
        get;
        set;
    }

    public override IntVector2 WindowedLocation
    {
        get;
        set;
    }

    public override string Caption
    {
        get;
        set;
    }

    public override WindowMode WindowMode
    {
        get;
        set;
    }

    public override AntialiasMode AntialiasMode
    {
        get;
        set;
    }

    public override ScreenMode FullScreenMode
    {
        get;
        set;
    }

    public override VSyncMode VSync
    {
        get;
        set;
    }

    public override IntVector2 Size
    {
        get
        {
            // Windowed and borderless modes report WindowedSize, exclusive full screen reports the
            // full-screen resolution, and any other value throws.
            switch (WindowMode)
            {
                case WindowMode.FixedWindow:
                case WindowMode.ResizableWindow:
                case WindowMode.BorderlessFullScreen:
                    return WindowedSize;
                case WindowMode.ExclusiveFullScreen:
                    return FullScreenMode.Resolution;
                default:
                    throw new Exception("Invalid WindowMode.");
            }
        }
        set
        {
            switch (WindowMode)
            {
                case WindowMode.FixedWindow:
                case WindowMode.ResizableWindow:
                    WindowedSize = value;
                    return;
                case WindowMode.ExclusiveFullScreen:
                    // Only the resolution changes and the current refresh rate is kept; for
                    // example, setting 800 x 600 on 1024 x 768 @ 60 gives 800 x 600 @ 60.
                    FullScreenMode = new ScreenMode(value, FullScreenMode.RefreshRate);
                    return;
                case WindowMode.BorderlessFullScreen:
                    // Borderless cannot be sized here, unlike in the getter, which reads
                    // WindowedSize in that mode.
                    throw new InvalidOperationException("Cannot set the size of the window while running in borderless window mode.");
                default:
                    throw new Exception("Invalid WindowMode.");
            }
        }
    }

    public override int AdapterIndex
    {
        get;
    }

    public override int MonitorIndex
    {
        get;
        set;
    }

    public override bool IsFocused
    {
        get
        {
            return true;
        }
    }

    public override bool IsMinimized
    {
        get;
        set;
    }

    public override bool IsMaximized
    {
        get;
        set;
    }

    public override IntVector2 MinWholeWindowSize
    {
        get;
        set;
    }

    public override IntVector2 MaxWholeWindowSize
    {
        get;
        set;
    }

    public override bool IsClosed
    {
        get
        {
            return _closed;
        }
    }

    public override CursorManager Cursors
    {
        // Each NullWindow gets its own cursor manager.
        get;
    } = new NullCursorManager();

    public NullWindow(WindowMode windowMode, IntVector2 windowedLocation, IntVector2 windowedSize, ScreenMode fullScreenMode,
        bool maximized, VSyncMode vSync, AntialiasMode antialiasMode, int adapterIndex, int monitorIndex, string caption)
    {
        WindowMode = windowMode;
        WindowedLocation = windowedLocation;
        WindowedSize = windowedSize;
        FullScreenMode = fullScreenMode;
        IsMaximized = maximized;
        VSync = vSync;
        AntialiasMode = antialiasMode;
        AdapterIndex = adapterIndex;
        MonitorIndex = monitorIndex;
        Caption = caption;

        // Raised after every setting is stored, so the base class's handler reads a Size that
        // matches the given mode and sizes.
        InvokeResizedOrModeChanged();
    }

    public override void Close()
    {
        // No Closing or Closed event is raised; IsClosed just turns true.
        _closed = true;
    }

    public override MonitorInfo[] GetAvailableMonitors()
    {
        return [new MonitorInfo(0, "Null Monitor")];
    }

    public override ScreenMode[] GetMonitorScreenModes(int monitorIndex)
    {
        // The monitor index is ignored: every index gets the same single mode, matching the
        // desktop bounds below.
        return [new ScreenMode(1024, 768, 60)];
    }

    public override IntRect GetMonitorDesktopBounds(int monitorIndex)
    {
        return new IntRect(0, 0, 1024, 768);
    }

    public override void FlashNotif()
    { }

    public override string GetDebugText()
    {
        return GetType().Name;
    }
}
