using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Scene;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// The part of a scroll bar that slides along the track: its place shows the value, and dragging
/// it sets the value.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ScrollBarPaddle : DynamicWidget
{
    /// <summary>
    /// Places and sizes the paddle in the track and handles dragging it.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public PaddleRectController RectController { get; }

    /// <param name="copySettingsFrom">The paddle to copy settings from, or null.</param>
    /// <param name="trackRectProvider">The rect the paddle slides along.</param>
    /// <param name="scrollBar">The bar the paddle belongs to; a drag follows the mouse through its frames.</param>
    /// <param name="valueProvider">The value the paddle shows and sets.</param>
    public ScrollBarPaddle(ScrollBarPaddle copySettingsFrom, IRectProvider trackRectProvider, Widget scrollBar, IRangedValueProvider<float> valueProvider) : base(null)
    {
        RectController = new PaddleRectController(trackRectProvider, scrollBar, valueProvider);
        Components.Add(RectController);

        if (copySettingsFrom != null)
            CopySettingsFrom(copySettingsFrom);
    }

    public void CopySettingsFrom(ScrollBarPaddle other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
        {
            RectController.CopySettingsFrom(other.RectController);
        });
    }

    /// <summary>
    /// Works out the paddle's rect from the value and the track, and the two page rects on either
    /// side of it. With range 0..100, a page of 25 and a 100-unit track, a DynamicValue paddle is
    /// 20 long, and at value 50 it starts 40 along the track.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class PaddleRectController : WidgetComponent
    {
        readonly IRectProvider _trackRectProvider;
        readonly Widget _scrollBar;
        readonly IRangedValueProvider<float> _valueProvider;
        readonly SimpleRectProvider _pageDecreaseRect;
        readonly SimpleRectProvider _pageIncreaseRect;
        bool p_vertical;
        PaddleSizeMode p_paddleSizeMode;
        float p_paddlePixelSize;
        float p_minPaddlePixelSize;
        float p_paddleValueSize;
        bool _isDragging;
        float _grabOffset;

        public PaddleRectController(IRectProvider trackRectProvider, Widget scrollBar, IRangedValueProvider<float> valueProvider)
        {
            if (trackRectProvider == null) throw new ArgumentNullException(nameof(trackRectProvider));
            if (scrollBar == null) throw new ArgumentNullException(nameof(scrollBar));
            if (valueProvider == null) throw new ArgumentNullException(nameof(valueProvider));
            _trackRectProvider = trackRectProvider;
            _scrollBar = scrollBar;
            _valueProvider = valueProvider;
            _pageDecreaseRect = new SimpleRectProvider(Rect.Zero, this);
            _pageIncreaseRect = new SimpleRectProvider(Rect.Zero, this);
            _trackRectProvider.ScreenRectChanged += OnRectChanged;
            _valueProvider.ValueChanged += OnValueChanged;
            _valueProvider.MinValueChanged += OnValueChanged;
            _valueProvider.MaxValueChanged += OnValueChanged;
        }

        /// <summary>
        /// True for a bar running top to bottom, false for one running left to right.
        /// </summary>
        [Serialize(Optional = true)]
        public bool Vertical
        {
            get => p_vertical;
            set { p_vertical = value; Refresh(); }
        }

        [Serialize(Optional = true)]
        public PaddleSizeMode PaddleSizeMode
        {
            get => p_paddleSizeMode;
            set { p_paddleSizeMode = value; Refresh(); }
        }

        /// <summary>
        /// The paddle's length with PaddleSizeMode.FixedPixel.
        /// </summary>
        [Serialize(Optional = true)]
        public float PaddlePixelSize
        {
            get => p_paddlePixelSize;
            set { p_paddlePixelSize = value; Refresh(); }
        }

        /// <summary>
        /// The paddle is never shorter than this, so it stays easy to grab over a long range.
        /// </summary>
        [Serialize(Optional = true)]
        public float MinPaddlePixelSize
        {
            get => p_minPaddlePixelSize;
            set { p_minPaddlePixelSize = value; Refresh(); }
        }

        /// <summary>
        /// With PaddleSizeMode.DynamicValue, the part of the range that is in view, such as a scroll
        /// box's view height: the paddle's share of the track is this over the range plus this.
        /// </summary>
        [Serialize(Optional = true)]
        public float PaddleValueSize
        {
            get => p_paddleValueSize;
            set { p_paddleValueSize = value; Refresh(); }
        }

        /// <summary>
        /// The track between the paddle and the end of the greater values.
        /// </summary>
        public IRectProvider PageIncreaseRectProvider => _pageIncreaseRect;

        /// <summary>
        /// The track between the start and the paddle.
        /// </summary>
        public IRectProvider PageDecreaseRectProvider => _pageDecreaseRect;

        public void CopySettingsFrom(PaddleRectController other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            base.CopySettingsFrom(other);
            Vertical = other.Vertical;
            PaddleSizeMode = other.PaddleSizeMode;
            PaddlePixelSize = other.PaddlePixelSize;
            MinPaddlePixelSize = other.MinPaddlePixelSize;
            PaddleValueSize = other.PaddleValueSize;
        }

        protected override void OnComponentAttached(Widget widget)
        {
            // Placing the paddle moves it, and so does its parent; either way it is placed again.
            widget.ScreenRectChanged += OnRectChanged;
            Refresh();
        }

        protected override void OnComponentDetaching(Widget widget)
        {
            widget.ScreenRectChanged -= OnRectChanged;
        }

        protected override void OnComponentDeactivated() => EndDrag();

        protected internal override bool OnMouseEntered(ref bool childReacted) => OnMouseStayed(ref childReacted);

        /// <summary>
        /// A left press on the paddle grabs it where it was pressed.
        /// </summary>
        protected internal override bool OnMouseStayed(ref bool childReacted)
        {
            if (!childReacted && !_isDragging && Widget!.IsInputActive && App.Mouse.LeftButton.WasPressed)
            {
                Rect paddle = Widget.ScreenRect;
                _grabOffset = Along(Root!.UIMouseLocation) - (p_vertical ? paddle.Y : paddle.X);
                _isDragging = true;
                _scrollBar.BeforeFrameInput += OnDragFrame;
            }
            return true;
        }

        void EndDrag()
        {
            if (_isDragging)
            {
                _isDragging = false;
                _scrollBar.BeforeFrameInput -= OnDragFrame;
            }
        }

        /// <summary>
        /// Each frame of a drag turns the mouse position back into a value, until the button is
        /// released.
        /// </summary>
        void OnDragFrame(object? sender, EventArgs e)
        {
            IGuiRoot? root = Root;
            if (root == null || !IsActive || !App.Mouse.LeftButton.IsDown)
            {
                EndDrag();
                return;
            }
            Rect track = _trackRectProvider.ScreenRect;
            Rect paddle = Widget!.ScreenRect;
            float trackStart = p_vertical ? track.Y : track.X;
            float travel = (p_vertical ? track.Height - paddle.Height : track.Width - paddle.Width);
            float fraction = travel > 0 ? Mathx.Clamp((Along(root.UIMouseLocation) - _grabOffset - trackStart) / travel, 0, 1) : 0;
            float min = _valueProvider.MinValue;
            float max = _valueProvider.MaxValue;
            _valueProvider.Value = min + fraction * (max - min);
        }

        float Along(Vector2 point) => p_vertical ? point.Y : point.X;

        void OnRectChanged(object? sender, RectEventArgs e) => Refresh();

        void OnValueChanged(object? sender, ValueChangedEventArgs<float> e) => Refresh();

        void Refresh()
        {
            Rect track = _trackRectProvider.ScreenRect;
            float trackLength = p_vertical ? track.Height : track.Width;
            float min = _valueProvider.MinValue;
            float max = _valueProvider.MaxValue;
            float range = Mathx.Max(max - min, 0);
            float length;
            if (p_paddleSizeMode == PaddleSizeMode.FixedPixel)
                length = p_paddlePixelSize;
            else
                length = range + p_paddleValueSize > 0 ? trackLength * p_paddleValueSize / (range + p_paddleValueSize) : trackLength;
            length = Mathx.Min(Mathx.Max(length, p_minPaddlePixelSize), trackLength);
            float fraction = range > 0 ? Mathx.Clamp((_valueProvider.Value - min) / range, 0, 1) : 0;
            float offset = (trackLength - length) * fraction;

            Rect paddle;
            if (p_vertical)
            {
                paddle = new Rect(track.X, track.Y + offset, track.Width, length);
                _pageDecreaseRect.ScreenRect = Rect.FromEdges(track.Left, track.Top, track.Right, paddle.Top);
                _pageIncreaseRect.ScreenRect = Rect.FromEdges(track.Left, paddle.Bottom, track.Right, track.Bottom);
            }
            else
            {
                paddle = new Rect(track.X + offset, track.Y, length, track.Height);
                _pageDecreaseRect.ScreenRect = Rect.FromEdges(track.Left, track.Top, paddle.Left, track.Bottom);
                _pageIncreaseRect.ScreenRect = Rect.FromEdges(paddle.Right, track.Top, track.Right, track.Bottom);
            }

            Widget? widget = Widget;
            if (widget != null && IsSignificantChange(widget.ScreenRect, paddle))
                widget.SetLocalRect(ScreenToLocal(widget, paddle), true, true);
        }
    }

    /// <summary>
    /// A widget's local rect is its screen rect moved by its parent's origin, so the same move
    /// takes any screen rect into the widget's local terms.
    /// </summary>
    internal static Rect ScreenToLocal(Widget widget, Rect screenRect)
    {
        Rect local = widget.LocalRect;
        Rect screen = widget.ScreenRect;
        return new Rect(screenRect.X - screen.X + local.X, screenRect.Y - screen.Y + local.Y, screenRect.Width, screenRect.Height);
    }
}
