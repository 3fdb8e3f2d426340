using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.ToolTips;
using Ixmeno.Gui.Quick.WidgetModifiers;

namespace Ixmeno.Developer.Editing;

/// <summary>
/// Quick gui modifiers for editors.
/// </summary>
public static class EditorHelpers
{
    private static readonly IQuickWidgetModifier<Widget> ReadOnlyModifier = new InputActiveModifier(false);
    private static readonly IQuickWidgetModifier<Widget> EditableModifier = new InputActiveModifier(true);

    /// <summary>
    /// With the ReadOnly flag, switches the widget's input off, and so that of everything in it;
    /// otherwise leaves it as it is.
    /// </summary>
    public static IQuickWidgetModifier<Widget> ReadOnly(this EditorFlags flags)
        => (flags & EditorFlags.ReadOnly) != 0 ? ReadOnlyModifier : EditableModifier;

    /// <summary>
    /// The same for callers that import this class with using static, which makes only the
    /// non-extension methods callable by their plain name.
    /// </summary>
    public static IQuickWidgetModifier<Widget> ReadOnly(in EditorFlags flags)
        => flags.ReadOnly();

    /// <summary>
    /// Tells, in a tooltip, that the widget has a context menu.
    /// </summary>
    public static IQuickWidgetModifier<Widget> ContextMenuTooltip { get; } = new ToolTipModifier("Right-click for options.");

    private sealed class InputActiveModifier : IQuickWidgetModifier<Widget>
    {
        private readonly bool _inputActive;

        public InputActiveModifier(bool inputActive) => _inputActive = inputActive;

        public void Apply(Widget widget)
        {
            if (!_inputActive)
            {
                widget.SelfInputActive = false;
            }
        }
    }

    private sealed class ToolTipModifier : IQuickWidgetModifier<Widget>
    {
        private readonly string _text;

        public ToolTipModifier(string text) => _text = text;

        public void Apply(Widget widget) => widget.Components.Add(new ToolTipSource(_text));
    }

    /// <summary>
    /// Offers its text to the widget's tooltip display while the mouse is over the widget.
    /// </summary>
    private sealed class ToolTipSource : WidgetComponent, IToolTipSource
    {
        private IToolTipDisplay? _display;

        public ToolTipSource(string text) => ToolTipText = text;

        public string ToolTipText { get; }

        public Rect ScreenRect => Widget?.ScreenRect ?? Rect.Zero;

        public event EventHandler<RectEventArgs>? ScreenRectChanged;
        public event EventHandler<RectEventArgs>? ScreenRectLocationChanged;
        public event EventHandler<RectEventArgs>? ScreenRectSizeChanged;

        protected override void OnComponentAttached(Widget widget)
        {
            widget.ScreenRectChanged += OnScreenRectChanged;
            widget.ScreenRectLocationChanged += OnScreenRectLocationChanged;
            widget.ScreenRectSizeChanged += OnScreenRectSizeChanged;
        }

        protected override void OnComponentDetaching(Widget widget)
        {
            widget.ScreenRectChanged -= OnScreenRectChanged;
            widget.ScreenRectLocationChanged -= OnScreenRectLocationChanged;
            widget.ScreenRectSizeChanged -= OnScreenRectSizeChanged;
        }

        protected override void OnComponentDeactivated() => ClearToolTip();

        protected internal override bool OnMouseEntered(ref bool childReacted)
        {
            _display = Widget!.GetToolTipDisplay();
            _display?.SetToolTipSource(this);
            return false;
        }

        protected internal override void OnMouseLeft() => ClearToolTip();

        private void ClearToolTip()
        {
            _display?.ClearToolTipSource(this);
            _display = null;
        }

        private void OnScreenRectChanged(object? sender, RectEventArgs e) => ScreenRectChanged?.Invoke(this, e);
        private void OnScreenRectLocationChanged(object? sender, RectEventArgs e) => ScreenRectLocationChanged?.Invoke(this, e);
        private void OnScreenRectSizeChanged(object? sender, RectEventArgs e) => ScreenRectSizeChanged?.Invoke(this, e);
    }
}
