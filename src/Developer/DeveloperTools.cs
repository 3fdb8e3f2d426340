/*
 * Hosts a developer console and debug overlay layer as a GUI root drawn on top of its parent. The
 * console is a window docked to the top edge, toggled by a hotkey, that runs each submitted line
 * as Python in a scope created on first use, with app, edit, texview, dev and state bound. Debug
 * draw and print calls only enqueue callbacks with a duration into a shared concurrent queue. Each
 * Draw drains that queue, runs every callback inside a pushed transform, and puts back those with
 * time left. Menu bar contents are rebuilt by an immediate-mode callback that runs registered
 * debug menus before its own Console category.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Ixmeno.Developer.Editing;
using Ixmeno.Developer.Profiling;
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.Components;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Input;
using Ixmeno.IO;
using Ixmeno.Logging;
using Ixmeno.Pooling;
using Ixmeno.Timing;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using IronPython.Runtime.Types;
using Color = Ixmeno.Graphics.Color;
using Texture = Ixmeno.Graphics.Texture;
using Seg = Ixmeno.Graphics.Seg;
using Quad = Ixmeno.Graphics.Quad;
using Tri = Ixmeno.Graphics.Tri;
using Font = Ixmeno.Graphics.Text.Font;
using FontStyle = Ixmeno.Graphics.Text.FontStyle;
using SpriteScaleMode = Ixmeno.Graphics.SpriteScaleMode;

namespace Ixmeno.Developer;

public class DeveloperTools : GuiRoot
{
    /// <summary>
    /// Raised once, at the end of the first scope initialization and after the built-in variables
    /// are set, so handlers may overwrite them; handlers added after the first command or
    /// SetScriptVariable call are never invoked.
    /// </summary>
    public event Action<DeveloperTools>? OnRegisterShellVariables;

    private readonly WindowBox _topWindow;
    private readonly ScriptConsole _console;

    [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
    [MemberNotNull(nameof(_pythonScope), nameof(_pythonCommandWriter))]
    private void InitializePythonScope()
    {
        if (_pythonScope is null)
        {
            _pythonScope = App.Scripts.CreateScope();
            // Binds the Python type of App rather than an instance, so scripts reach its static
            // members through app.
            _pythonScope.SetVariable("app", DynamicHelpers.GetPythonTypeFromType(typeof(App)));
            _pythonScope.SetVariable("edit", (object obj) => OpenEditorWindow(obj));
            _pythonScope.SetVariable("texview", (Texture tex) => ViewTexture(tex));

            _pythonScope.SetVariable("dev", this);

            // Echoed commands go to the log tagged as script input, which the console displays
            // through Logger.History.
            _pythonCommandWriter = Logger.CreateLogInputWriter(LogTypes.ScriptInput);

            OnRegisterShellVariables?.Invoke(this);
        }
    }

    private ScriptScope? _pythonScope;
    private TextWriter? _pythonCommandWriter;

    /// <summary>
    /// Reflects only the console window's own active flag, which the hotkey in Input toggles.
    /// </summary>
    public bool IsShowing => _topWindow.SelfActive;

    private readonly EditorFactory _ef = new EditorFactory { AllowPopouts = true };
    private readonly List<QuickGuiCallback> _debugMenuCallbacks = new List<QuickGuiCallback>();
    /// <summary>
    /// A ConcurrentQueue lets draw requests be enqueued from any thread while Draw drains it; each
    /// entry pairs the remaining display time with the callback.
    /// </summary>
    private readonly ConcurrentQueue<(Time duration, Action drawCustomCallback)> _debugDrawActions = new ConcurrentQueue<(Time duration, Action drawCustomCallback)>();
    /// <summary>
    /// Collects the text of Print calls during the callback loop in Draw, which renders and clears
    /// it in the same frame.
    /// </summary>
    private readonly StringBuilder _debugPrintText = new StringBuilder();

    private ProfilerWindow? _profilerWindow;
    private FastParallelProfilerWindow? _fpProfilerWindow;

    public DeveloperTools()
        : base(null, true)
    {
        AutoClear = false;

        // The height is restored from preferences, defaulting to 30 when the key or the
        // preferences object is missing.
        _topWindow = new WindowBox
        {
            AnchorRect = AnchorPresets.TopStretch,
            Height = App.Preferences?.Get("Developer.ConsoleHeight", 30f) ?? 30f,
            SelfActive = false
        };
        _topWindow.NineSlice.Flags = NineSliceFlags.Bottom | NineSliceFlags.Center;
        _topWindow.TitleBox.Height = 24;
        _topWindow.TitleBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight;
        // Dragging, the title label and raising are turned off so the window stays pinned to the
        // top; only edge resizing remains, with a 30-pixel minimum height.
        _topWindow.DragController.SelfActive = false;
        _topWindow.ResizeController.MinSize = new Vector2(0, 30);
        _topWindow.TitleLabel.SelfActive = false;
        _topWindow.RaiseController.SelfActive = false;
        _topWindow.TitleBox.NineSlice.CopySettingsFrom(MenuBar.Default.NineSlice);
        AddChild(_topWindow);
        // Persisting only when an edge drag ends saves the height once per resize, and the
        // constructor reads it back on the next run.
        _topWindow.ResizeController.EdgeDragEnded += (_, _) =>
        {
            App.Preferences?.Set("Developer.ConsoleHeight", _topWindow.Height);
        };

        // The title box becomes an immediate-mode menu bar whose contents OnMenuBarGui rebuilds.
        var widgetManager = new QuickWidgetManager(OnMenuBarGui, _topWindow.TitleBox);
        _topWindow.TitleBox.Components.Add(widgetManager);

        // The console lists Logger.History and passes each submitted line to ExecuteCommand.
        _console = new ScriptConsole(Logger.History, ExecuteCommand)
        {
            AnchorRect = AnchorPresets.Fill,
            NineSlice =
            {
                Flags = NineSliceFlags.Center
            }
        };
        _topWindow.AddChild(_console);
    }

    public void ShowConsole()
    {
        _topWindow.SelfActive = true;
    }

    public void HideConsole()
    {
        _topWindow.SelfActive = false;
    }

    public void AddDebugMenus(QuickGuiCallback onQuickGui)
    {
        if (onQuickGui is null)
        {
            throw new ArgumentNullException(nameof(onQuickGui));
        }

        _debugMenuCallbacks.Add(onQuickGui);
    }

    public void RemoveDebugMenus(QuickGuiCallback onQuickGui)
    {
        if (onQuickGui is null)
        {
            throw new ArgumentNullException(nameof(onQuickGui));
        }

        _debugMenuCallbacks.Remove(onQuickGui);
    }

    public void OpenEditorWindow(object obj)
    {
        // The editor window opens at the mouse position and leaves the root's children when its
        // close button is clicked.
        var window = _ef.CreateEditorWindow(obj);
        window.Location = UIMouseLocation;
        RootWidget.AddChild(window);

        window.CloseButton.Clicked += (_, _) => { RootWidget.Children.Remove(window); };
    }

    public void ViewTexture(Texture tex)
    {
        if (tex is null)
        {
            throw new ArgumentNullException(nameof(tex));
        }

        // With no file path the title reads, for a 256 by 128 texture, "Texture (256x128)".
        var previewWindow = new WindowBox
        {
            Rect = new Rect(100, 100, 200, 200),
            TitleText = $"{(FilePath?)tex.CreateParams.FilePath ?? "Texture"} ({tex.ActualSize.X}x{tex.ActualSize.Y})"
        };
        var image = new Image(tex)
        {
            AnchorRect = AnchorPresets.Fill,
            Sprite =
            {
                ScaleMode = SpriteScaleMode.FitMaintainAspect
            }
        };
        previewWindow.AddChild(image);
        AddChild(previewWindow);
        previewWindow.CloseButton.Clicked += (_, _) => { RootWidget.Children.Remove(previewWindow); };
    }

    public void ShowProfilerWindow()
    {
        // Only one profiler window exists at a time; a second call returns until
        // HideProfilerWindow clears the field, which the close button also triggers.
        if (_profilerWindow is not null)
        {
            return;
        }

        _profilerWindow = new ProfilerWindow
        {
            Location = new Vector2(200, 200)
        };
        AddChild(_profilerWindow);
        _profilerWindow.CloseButton.Clicked += (_, _) =>
        {
            HideProfilerWindow();
        };
    }

    public void HideProfilerWindow()
    {
        if (_profilerWindow is not null)
        {
            RootWidget.Children.Remove(_profilerWindow);
            _profilerWindow = null;
        }
    }

    public void ShowFastParallelProfilerWindow()
    {
        // Single-instance guard, matching ShowProfilerWindow.
        if (_fpProfilerWindow is not null)
        {
            return;
        }

        _fpProfilerWindow = new FastParallelProfilerWindow
        {
            Location = new Vector2(200, 200)
        };
        AddChild(_fpProfilerWindow);
        _fpProfilerWindow.CloseButton.Clicked += (_, _) =>
        {
            HideFastParallelProfilerWindow();
        };
    }

    public void HideFastParallelProfilerWindow()
    {
        if (_fpProfilerWindow is not null)
        {
            RootWidget.Children.Remove(_fpProfilerWindow);
            _fpProfilerWindow = null;
        }
    }

    public void ExecuteCommand(string command)
    {
        if (command is null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        // The scope and writer are created here on first use, which also raises
        // OnRegisterShellVariables.
        InitializePythonScope();

        _pythonCommandWriter.WriteLine("> " + command);

        try
        {
            // state is rebound before every command, so scripts always see the director's current
            // top state rather than the one from the scope's creation.
            _pythonScope.SetVariable("state", App.Director.PeekState());
            App.Scripts.ExecuteString(command, _pythonScope, SourceCodeKind.SingleStatement);
        }
        catch (Exception e)
        {
            // Script errors are logged as script error output and not rethrown, so a bad command
            // cannot break the console; a fresh writer is created for each error.
            Logger.CreateLogInputWriter(LogTypes.ScriptOutputError).WriteLine(e.Message);
        }
    }

    public void SetScriptVariable(string variable, object value)
    {
        // Initializing first lets callers set variables before any command has run; an existing
        // name, built-ins included, is overwritten.
        InitializePythonScope();

        _pythonScope.SetVariable(variable, value);
    }

    public void DrawCustomOverlay(Action drawCustomCallback, Time duration = default)
    {
        if (drawCustomCallback is null)
        {
            throw new ArgumentNullException(nameof(drawCustomCallback));
        }

        // With the default zero duration the callback runs on the next Draw and is then dropped,
        // because zero minus the frame time is not positive.
        _debugDrawActions.Enqueue((duration, drawCustomCallback));
    }

    /// <summary>
    /// Each draw shape has three forms: with no matrix, the orthographic screen projection is
    /// computed when the overlay draws; a Matrix is captured as given; a Func is evaluated on every
    /// frame the overlay is drawn.
    /// </summary>
    public void DrawRect(RotRect rect, Color color, Time duration = default)
    {
        DrawRect(rect, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration);
    }

    public void DrawRect(RotRect rect, Color color, Matrix objToViewportMatrix, Time duration = default)
    {
        DrawRect(rect, color, () => objToViewportMatrix, duration);
    }

    public void DrawRect(RotRect rect, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default)
    {
        _debugDrawActions.Enqueue((duration, () =>
        {
            App.Graphics.Transform = getObjToViewportMatrix();
            App.Graphics.SetToMaterial(null);

            // The outline is the four rectangle edges drawn as separate segments.
            App.Graphics.Draw(new Seg(rect.Edge1, color));
            App.Graphics.Draw(new Seg(rect.Edge2, color));
            App.Graphics.Draw(new Seg(rect.Edge3, color));
            App.Graphics.Draw(new Seg(rect.Edge4, color));
        }));
    }

    public void DrawFilledRect(RotRect rect, Color color, Time duration = default)
    {
        DrawFilledRect(rect, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration);
    }

    public void DrawFilledRect(RotRect rect, Color color, Matrix objToViewportMatrix, Time duration = default)
    {
        DrawFilledRect(rect, color, () => objToViewportMatrix, duration);
    }

    public void DrawFilledRect(RotRect rect, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default)
    {
        _debugDrawActions.Enqueue((duration, () =>
        {
            App.Graphics.Transform = getObjToViewportMatrix();
            App.Graphics.SetToMaterial(null);

            App.Graphics.Draw(new Quad(rect, color));
        }));
    }

    public void DrawLine(Segment segment, Color color, Time duration = default)
    {
        DrawLine(segment, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration);
    }

    public void DrawLine(Segment segment, Color color, Matrix objToViewportMatrix, Time duration = default)
    {
        DrawLine(segment, color, () => objToViewportMatrix, duration);
    }

    public void DrawLine(Segment segment, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default)
    {
        _debugDrawActions.Enqueue((duration, () =>
        {
            App.Graphics.Transform = getObjToViewportMatrix();
            App.Graphics.SetToMaterial(null);

            App.Graphics.Draw(new Seg(segment, color));
        }));
    }

    public void DrawCircle(Circle circle, Color color, Time duration = default, int sides = 32)
    {
        DrawCircle(circle, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration, sides);
    }

    public void DrawCircle(Circle circle, Color color, Matrix objToViewportMatrix, Time duration = default, int sides = 32)
    {
        DrawCircle(circle, color, () => objToViewportMatrix, duration, sides);
    }

    public void DrawCircle(Circle circle, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default, int sides = 32)
    {
        _debugDrawActions.Enqueue((duration, () =>
        {
            App.Graphics.Transform = getObjToViewportMatrix();
            App.Graphics.SetToMaterial(null);

            // Segments join points at equal angle steps; with 4 sides the step is PI/2, giving
            // points at 0, 90, 180, 270 and 360 degrees, the last meeting the first. Zero or
            // negative sides draw nothing because the loop never runs.
            for (var i = 0; i < sides; i++)
            {
                var a1 = i * (MathF.PI * 2 / sides);
                var a2 = (i + 1) * (MathF.PI * 2 / sides);
                App.Graphics.Draw(new Seg(circle.Center + new Vector2(MathF.Cos(a1), MathF.Sin(a1)) * circle.Radius, circle.Center + new Vector2(MathF.Cos(a2), MathF.Sin(a2)) * circle.Radius, color));
            }
        }));
    }

    public void DrawFilledCircle(Circle circle, Color color, Time duration = default, int sides = 32)
    {
        DrawFilledCircle(circle, color, () => Matrix.ProjectionOrthographic(App.Graphics), duration, sides);
    }

    public void DrawFilledCircle(Circle circle, Color color, Matrix objToViewportMatrix, Time duration = default, int sides = 32)
    {
        DrawFilledCircle(circle, color, () => objToViewportMatrix, duration, sides);
    }

    public void DrawFilledCircle(Circle circle, Color color, Func<Matrix> getObjToViewportMatrix, Time duration = default, int sides = 32)
    {
        _debugDrawActions.Enqueue((duration, () =>
        {
            App.Graphics.Transform = getObjToViewportMatrix();
            App.Graphics.SetToMaterial(null);

            // Fills the circle as a fan of triangles that share the center, one per side, all with
            // the same vertex color.
            for (var i = 0; i < sides; i++)
            {
                var a1 = i * (MathF.PI * 2 / sides);
                var a2 = (i + 1) * (MathF.PI * 2 / sides);
                App.Graphics.Draw(new Tri(circle.Center, circle.Center + new Vector2(MathF.Cos(a1), MathF.Sin(a1)) * circle.Radius, circle.Center + new Vector2(MathF.Cos(a2), MathF.Sin(a2)) * circle.Radius, color, color, color));
            }
        }));
    }

    public void DrawText(string text, Vector2 loc, Color color, Time duration = default)
    {
        _debugDrawActions.Enqueue((duration, () =>
        {
            // Text is always placed in screen coordinates, at size 16 over a half-transparent
            // black background.
            App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics);
            Font.Default.DrawText(App.Graphics, text, loc, color, new Color(0, 0, 0, 0.5f), 16);
        }));
    }

    public void Print(string text, Time duration = default)
    {
        // Print defers appending to the draw pass, so the line appears on every frame its callback
        // is still queued.
        _debugDrawActions.Enqueue((duration, () =>
        {
            _debugPrintText.AppendLine(text);
        }));
    }

    private void OnMenuBarGui(QuickGui gui)
    {
        // Registered callbacks run first, so their menus precede the Console category, which is
        // docked right.
        foreach (var cb in _debugMenuCallbacks)
        {
            cb(gui);
        }

        using (gui.MenuCategory(nameof(Console), QuickWidgetModifiers.Dock(DockMode.Right)))
        {
            using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight,
                       QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height(28f),
                       QuickWidgetModifiers.AutoWidth, QuickWidgetModifiers.MinAutoWidth(250),
                       QuickWidgetModifiers.MaxAutoWidth(250)))
            {
                gui.Label(" Log History: ", QuickWidgetModifiers.PercentileWidth(60), QuickWidgetModifiers.TextAlignLeft);

                // Clamped to at least 1 so the log history never becomes zero-sized from the edit
                // field, and to int.MaxValue so a larger uint does not wrap to a negative limit.
                Logger.History.MaxLogEntries = (int)Math.Clamp(gui.UInt32EditField((uint)Logger.History.MaxLogEntries, QuickWidgetModifiers.PercentileWidth(40)), 1, int.MaxValue);
            }

            using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight,
                       QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height(28f),
                       QuickWidgetModifiers.AutoWidth, QuickWidgetModifiers.MinAutoWidth(250),
                       QuickWidgetModifiers.MaxAutoWidth(250)))
            {
                gui.Label(" Command History: ", QuickWidgetModifiers.PercentileWidth(60), QuickWidgetModifiers.TextAlignLeft);

                // Clamped like the log limit, since the console rejects a zero or negative limit.
                _console.MaxCommandHistory = (int)Math.Clamp(gui.UInt32EditField((uint)_console.MaxCommandHistory, QuickWidgetModifiers.PercentileWidth(40)), 1, int.MaxValue);
            }

            // Clearing empties the log history, which also empties the console's list of entries.
            if (gui.MenuItem("Clear Log"))
            {
                Logger.History.Clear();
            }

            if (gui.MenuItem("Clear Commands"))
            {
                _console.ClearCommandHistory();
            }
        }
    }

    protected override void Input(Action inputParent)
    {
        base.Input(inputParent);

        // Ctrl plus backtick flips the console between shown and hidden.
        if (App.Keyboard.HotkeyPressed(Key.ViControl, Key.ViTildeBacktick, true))
        {
            if (IsShowing)
            {
                HideConsole();
            }
            else
            {
                ShowConsole();
            }
        }

        // Input reaches the parent only when this GUI did not react to it, so typing in the
        // console does not leak through.
        if (!Reacted)
        {
            inputParent();
        }
    }

    protected override void Draw(Action drawParent)
    {
        // The parent draws first so overlays and widgets end up on top of it.
        drawParent();

        // Callbacks that still have time left collect in a temporary queue and return afterwards;
        // putting them straight back would make the while loop dequeue them again forever.
        using var delayedDraws = TempQueue<(Time duration, Action drawCustomCallback)>.Alloc();
        while (_debugDrawActions.TryDequeue(out var d))
        {
            using (App.Graphics.PushTransform())
            {
                d.drawCustomCallback();
            }

            // A callback with 1 second left and a frame time of 0.016 is requeued with 0.984; the
            // default zero duration becomes negative and is dropped.
            var newDuration = d.duration - App.Clock.DeltaTime;
            if (newDuration > 0)
            {
                delayedDraws.Enqueue((newDuration, d.drawCustomCallback));
            }
        }

        while (delayedDraws.Count > 0)
        {
            _debugDrawActions.Enqueue(delayedDraws.Dequeue());
        }

        // Printed text sits below the director's debug text, or at the top edge without it, at 16
        // scaled by GlobalUIScale; a scale of 1.5 gives 24.
        Font.Default.DrawText(App.Graphics, _debugPrintText.ToString(), new Vector2(0, App.Director.DebugTextRect?.Bottom ?? 0), Color.Red, Color.Black, (int)(16 * GlobalUIScale), 1, FontStyle.Regular, 0, true);
        // Clearing each frame keeps a line visible only while its Print callback is still queued.
        _debugPrintText.Clear();

        // The GUI widgets, console included, draw after the overlays.
        base.Draw(drawParent);
    }

    protected override void Update(Action updateParent)
    {
        updateParent();
        base.Update(updateParent);
    }

    protected override Ixmeno.Windows.Cursor GetCursor(Func<Ixmeno.Windows.Cursor> getParentCursor)
    {
        // The cursor comes from this GUI only when it reacted to input; otherwise the parent's is
        // used.
        if (Reacted)
        {
            return Cursor;
        }

        return getParentCursor();
    }

    protected override string? GetDebugText(Func<string?> getParentDebugText)
    {
        // The parent's debug text passes through unchanged.
        return getParentDebugText();
    }
}
