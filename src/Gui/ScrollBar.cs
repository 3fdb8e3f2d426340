using Ixmeno.Events;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Scene;
using Ixmeno.Gui.Components.ScrollBars;
using Ixmeno.Gui.Components.Values;
using Ixmeno.Serialization;
using System;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A scroll bar.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class ScrollBar : StaticWidget, IRangedValueProvider<float>
    {
        /// <summary>
        /// Like DefaultHorizontalSlider, these two are built lazily on first read.
        /// </summary>
        private static ScrollBar p_defaultHorizontal;
        private static ScrollBar p_defaultVertical;
        private static ScrollBar p_defaultHorizontalSlider;

        /// <summary>
        /// The default scroll bar.
        /// </summary>
        public static ScrollBar DefaultHorizontal
        {
            get
            {
                if (p_defaultHorizontal == null)
                {
                    p_defaultHorizontal = CreateDefault(false);
                }
                return p_defaultHorizontal;
            }
            set
            {
                p_defaultHorizontal = value;
            }
        }

        /// <summary>
        /// The default scroll bar.
        /// </summary>
        public static ScrollBar DefaultVertical
        {
            get
            {
                if (p_defaultVertical == null)
                {
                    p_defaultVertical = CreateDefault(true);
                }
                return p_defaultVertical;
            }
            set
            {
                p_defaultVertical = value;
            }
        }

        /// <summary>
        /// The default slider scroll bar.
        /// </summary>
        public static ScrollBar DefaultHorizontalSlider
        {
            get
            {
                // The slider default has both buttons hidden and a paddle fixed at 32 pixels,
                // within a bar 32 pixels high.
                if (p_defaultHorizontalSlider == null)
                {
                    // Created through the Horizontal constructor, so it starts from
                    // DefaultHorizontal's settings as they are at that moment.
                    p_defaultHorizontalSlider = new ScrollBar(Direction.Horizontal);
                    p_defaultHorizontalSlider.IncrementButton.SelfActive = false;
                    p_defaultHorizontalSlider.DecrementButton.SelfActive = false;
                    p_defaultHorizontalSlider.Paddle.RectController.PaddleSizeMode = PaddleSizeMode.FixedPixel;
                    p_defaultHorizontalSlider.Paddle.RectController.PaddlePixelSize = 32;
                    p_defaultHorizontalSlider.Paddle.RectController.MinPaddlePixelSize = 32;
                    p_defaultHorizontalSlider.Height = 32;
                }
                return p_defaultHorizontalSlider;
            }
            set
            {
                p_defaultHorizontalSlider = value;
            }
        }
        /// <summary>
        /// Invoked when the <see cref="Value"/> is changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;
        /// <summary>
        /// Invoked when the <see cref="MinValue"/> is changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<float>> MinValueChanged;
        /// <summary>
        /// Invoked when the <see cref="MaxValue"/> is changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<float>> MaxValueChanged;

        /// <summary>
        /// The docked children.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetDockedChildren<Widget> DockedChildren { get; }
        /// <summary>
        /// The layout children.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetLayoutChildren<Widget> Children { get; }
        /// <summary>
        /// The increment button.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public ImageButton IncrementButton { get; }
        /// <summary>
        /// The decrement button.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public ImageButton DecrementButton { get; }
        /// <summary>
        /// The page increase panel.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public ScrollBarPager IncreasePager { get; }
        /// <summary>
        /// The page decrease panel.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public ScrollBarPager DecreasePager { get; }
        /// <summary>
        /// The paddle.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public ScrollBarPaddle Paddle { get; }

        /// <summary>
        /// The value of the scroll bar.
        /// </summary>
        [Serialize(Optional = true)]
        public float Value
        {
            get
            {
                return p_value;
            }
            set
            {
                // An Interval of 0 disables snapping. Otherwise the value snaps to the nearest
                // multiple, e.g. an Interval of 0.25 turns 0.6 into 0.5.
                if (!Interval.Equals(0))
                {
                    value = Mathx.Round(value / Interval) * Interval;
                }

                // Compared after snapping, so a set that rounds back to the current value raises
                // no event.
                if (!value.Equals(p_value))
                {
                    var old = p_value;
                    p_value = value;
                    ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(old, value));
                }
            }
        }
        /// <summary>
        /// The minimum allowed value.
        /// </summary>
        [Serialize(Optional = true)]
        public float MinValue
        {
            get
            {
                return p_minValue;
            }
            set
            {
                if (!value.Equals(p_minValue))
                {
                    var old = p_minValue;
                    p_minValue = value;
                    MinValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(old, value));
                }
            }
        }
        /// <summary>
        /// The maximum allowed value.
        /// </summary>
        [Serialize(Optional = true)]
        public float MaxValue
        {
            get
            {
                return p_maxValue;
            }
            set
            {
                if (!value.Equals(p_maxValue))
                {
                    var old = p_maxValue;
                    p_maxValue = value;
                    MaxValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(old, value));
                }
            }
        }

        /// <summary>
        /// Values are rounded to a multiple of this amount.
        /// </summary>
        [Serialize(Optional = true)]
        public float Interval { get; set; }

        /// <summary>
        /// The amount to increment/decrement the <see cref="Value"/> by when the increment button is clicked. This follows the same rules as <see cref="Interval"/>.
        /// </summary>
        [Serialize(Optional = true)]
        public float IncrementAmount { get; set; }

        /// <summary>
        /// The amount to increment/decrease the <see cref="Value"/> when the page panales are clicked.
        /// </summary>
        [Serialize(Optional = true)]
        public float PageSize { get; set; }

        private float p_value;
        private float p_minValue;
        private float p_maxValue = 1;

        /// <summary>
        /// Creates a new scroll bar initialized with `copySettingsFrom`.
        /// </summary>
        /// <param name="copySettingsFrom">The scroll bar to copy settings from, or null.</param>
        public ScrollBar(ScrollBar copySettingsFrom) : base(null)
        {
            // The docked children fill the nine-slice; the layout children take the remaining
            // space after the buttons are docked.
            DockedChildren = new WidgetDockedChildren<Widget>(NineSlice);
            Components.Add(DockedChildren);
            Children = new WidgetLayoutChildren<Widget>(DockedChildren);
            Components.Add(Children);

            IncrementButton = new ImageButton((ImageButton)null);
            IncrementButton.Clicked += OnIncrementClicked;
            // The buttons are docked, so they take space before the paddle and pagers are laid
            // out.
            DockedChildren.Add(IncrementButton);
            DecrementButton = new ImageButton((ImageButton)null);
            DecrementButton.Clicked += OnDecrementClicked;
            DockedChildren.Add(DecrementButton);

            // The paddle receives this bar twice, once as a widget and once as its ranged value
            // provider.
            Paddle = new ScrollBarPaddle(null, DockedChildren, this, this);
            Children.Add(Paddle);

            // Each pager covers the space on one side of the paddle; a click in either pages the
            // value.
            IncreasePager = new ScrollBarPager(null, Paddle.RectController.PageIncreaseRectProvider);
            IncreasePager.Clicked += OnIncreasePageClicked;
            // The pagers are inserted ahead of the paddle in the child list, leaving the paddle
            // last.
            Children.Insert(0, IncreasePager);
            DecreasePager = new ScrollBarPager(null, Paddle.RectController.PageDecreaseRectProvider);
            DecreasePager.Clicked += OnDecreasePageClicked;
            Children.Insert(1, DecreasePager);

            // Runs last, so copied settings reach sub-widgets that already exist.
            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }
        /// <summary>
        /// Creates a new scroll bar based on `direction`.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <exception cref="NotSupportedException"></exception>
        public ScrollBar(Direction direction) : this(GetDefaultFor(direction)) { }

        public void CopySettingsFrom(ScrollBar other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                DockedChildren.CopySettingsFrom(other.DockedChildren);
                Children.CopySettingsFrom(other.Children);
                IncrementButton.CopySettingsFrom(other.IncrementButton);
                DecrementButton.CopySettingsFrom(other.DecrementButton);
                Paddle.CopySettingsFrom(other.Paddle);
                IncreasePager.CopySettingsFrom(other.IncreasePager);
                DecreasePager.CopySettingsFrom(other.DecreasePager);
                // Value is assigned before Interval, so it is snapped using this bar's current
                // Interval rather than the copied one.
                Value = other.Value;
                MinValue = other.MinValue;
                MaxValue = other.MaxValue;
                Interval = other.Interval;
                IncrementAmount = other.IncrementAmount;
                PageSize = other.PageSize;
            });
        }

        /// <summary>
        /// Clamps <see cref="Value"/> between <see cref="MinValue"/> and <see cref="MaxValue"/>.
        /// </summary>
        public void ClampValue()
        {
            // Not applied automatically by the Value setter; the result is also snapped to
            // Interval.
            Value = Mathx.Clamp(Value, MinValue, MaxValue);
        }

        private void OnIncrementClicked(object sender, EventArgs e)
        {
            OnIncrementClicked();
        }
        /// <summary>
        /// Invoked when the <see cref="IncrementButton"/> is clicked.
        /// </summary>
        protected virtual void OnIncrementClicked()
        {
            // Capped at MaxValue. The result is then snapped, so with Interval 1 and
            // IncrementAmount 0.4 a click can leave Value unchanged.
            Value = Mathx.Min(Value + IncrementAmount, MaxValue);
        }

        private void OnDecrementClicked(object sender, EventArgs e)
        {
            OnDecrementClicked();
        }
        /// <summary>
        /// Invoked when the <see cref="DecrementButton"/> is clicked.
        /// </summary>
        protected virtual void OnDecrementClicked()
        {
            // Floored at MinValue, then snapped to Interval like any other assignment.
            Value = Mathx.Max(Value - IncrementAmount, MinValue);
        }

        private void OnIncreasePageClicked(object sender, EventArgs e)
        {
            OnIncreasePageClicked();
        }
        /// <summary>
        /// Invoked when the <see cref="IncreasePager"/> is clicked.
        /// </summary>
        protected virtual void OnIncreasePageClicked()
        {
            // Paging is capped at MaxValue, in the same way as the increment button.
            Value = Mathx.Min(Value + PageSize, MaxValue);
        }

        private void OnDecreasePageClicked(object sender, EventArgs e)
        {
            OnDecreasePageClicked();
        }
        /// <summary>
        /// Invoked when the <see cref="DecreasePager"/> is clicked.
        /// </summary>
        protected virtual void OnDecreasePageClicked()
        {
            Value = Mathx.Max(Value - PageSize, MinValue);
        }

        /// <summary>
        /// A 16-unit bar from the static widget look: arrow buttons docked at both ends, a paddle
        /// sized from the value range, and invisible pagers on the track either side of it.
        /// </summary>
        private static ScrollBar CreateDefault(bool vertical)
        {
            ScrollBar bar = new ScrollBar(null);
            bar.CopySettingsFrom(StaticWidget.Default);
            bar.NineSlice.Flags = NineSliceFlags.Center;
            // Docked as a scroll box docks it before its thickness is set, so docking keeps the
            // thickness and a bar copying these settings gets it too.
            bar.DockMode = vertical ? DockMode.Right : DockMode.Bottom;
            if (vertical) bar.Width = 16; else bar.Height = 16;
            SetUpArrowButton(bar.DecrementButton, vertical ? DockMode.Top : DockMode.Left, vertical ? DefaultResources.ArrowUp : DefaultResources.ArrowLeft);
            SetUpArrowButton(bar.IncrementButton, vertical ? DockMode.Bottom : DockMode.Right, vertical ? DefaultResources.ArrowDown : DefaultResources.ArrowRight);
            bar.Paddle.CopySettingsFrom(DynamicWidget.Default);
            bar.Paddle.RectController.Vertical = vertical;
            bar.Paddle.RectController.PaddleSizeMode = PaddleSizeMode.DynamicValue;
            bar.Paddle.RectController.PaddlePixelSize = 16;
            bar.Paddle.RectController.MinPaddlePixelSize = 16;
            SetUpPager(bar.IncreasePager);
            SetUpPager(bar.DecreasePager);
            return bar;
        }

        private static void SetUpArrowButton(ImageButton button, DockMode dockMode, Graphics.ISprite arrow)
        {
            button.CopySettingsFrom(ImageButton.Default);
            button.DockMode = dockMode;
            // Docking stretches the button across the bar; along it, it is as long as the bar is thick.
            button.Width = 16;
            button.Height = 16;
            button.ImageSprite.CopySpriteFrom(arrow);
            // Holding a button keeps stepping the value.
            button.ClickController.Holdable = true;
        }

        private static void SetUpPager(ScrollBarPager pager)
        {
            pager.CopySettingsFrom(Button.Default);
            pager.StateNormalNineSlice.Flags = NineSliceFlags.None;
            pager.StateHighlightedNineSlice.Flags = NineSliceFlags.None;
            pager.StatePressedNineSlice.Flags = NineSliceFlags.None;
            pager.StateDisabledNineSlice.Flags = NineSliceFlags.None;
            pager.ClickController.Holdable = true;
        }

        private static ScrollBar GetDefaultFor(Direction dir)
        {
            switch (dir)
            {
                case Direction.Horizontal: return DefaultHorizontal;
                case Direction.Vertical: return DefaultVertical;
                case Direction.HorizontalSlider: return DefaultHorizontalSlider;
                default: throw new NotSupportedException($"Unknown Direction '{dir}'.");
            }
        }

        /// <summary>
        /// Represents a direction.
        /// </summary>
        public enum Direction
        {
            /// <summary>
            /// The horizontal direction.
            /// </summary>
            Horizontal,
            /// <summary>
            /// The vertical direction.
            /// </summary>
            Vertical,
            /// <summary>
            /// The horizontal direction with button widgets hidden. Only the sliding paddle will be visible.
            /// </summary>
            HorizontalSlider
        }
    }
}
