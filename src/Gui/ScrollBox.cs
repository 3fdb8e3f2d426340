/*
 * A non-generic ScrollBox<Widget> with a lazily built shared Default, which the parameterless
 * constructor copies from. All layout and scrolling behaviour comes from the base class.
 */
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    [ReflectiveSerialization(Explicit = true)]
    public class ScrollBox : ScrollBox<Widget>
    {
        private static ScrollBox p_default;

        public static ScrollBox Default
        {
            get
            {
                // Built with null so it copies nothing and reading Default does not recurse. Both
                // scroll bars start from the default bars with range and value set to 0, step by
                // 32 per arrow click, and size their paddles from the value.
                if (p_default == null)
                {
                    p_default = new ScrollBox(null);
                    p_default.CopySettingsFrom(LayoutBox.Default);
                    p_default.HorizontalScrollBar.CopySettingsFrom(ScrollBar.DefaultHorizontal);
                    p_default.HorizontalScrollBar.DockMode = DockMode.Bottom;
                    p_default.HorizontalScrollBar.Paddle.RectController.PaddleSizeMode = Gui.Components.Scene.PaddleSizeMode.DynamicValue;
                    p_default.HorizontalScrollBar.IncrementAmount = 32;
                    p_default.HorizontalScrollBar.MinValue = 0;
                    p_default.HorizontalScrollBar.MaxValue = 0;
                    p_default.HorizontalScrollBar.Value = 0;
                    p_default.VerticalScrollBar.CopySettingsFrom(ScrollBar.DefaultVertical);
                    p_default.VerticalScrollBar.DockMode = DockMode.Right;
                    p_default.VerticalScrollBar.Paddle.RectController.PaddleSizeMode = Gui.Components.Scene.PaddleSizeMode.DynamicValue;
                    p_default.VerticalScrollBar.IncrementAmount = 32;
                    p_default.VerticalScrollBar.MinValue = 0;
                    p_default.VerticalScrollBar.MaxValue = 0;
                    p_default.VerticalScrollBar.Value = 0;
                    p_default.CornerWidget.CopySettingsFrom(StaticWidget.Default);
                    p_default.CornerWidget.DockMode = DockMode.Right;
                    // Read after VerticalScrollBar has copied its default, so the corner takes
                    // whatever width that default gave the vertical bar.
                    p_default.CornerWidget.Width = p_default.VerticalScrollBar.Width;
                    p_default.CornerWidget.NineSlice.Flags = NineSliceFlags.Center;
                    // The wheel moves by -48 per step with smooth scrolling on, using the velocity
                    // fraction and minimum velocity set below.
                    p_default.ScrollWheelController.IncrementAmount = -48;
                    p_default.ScrollWheelController.EnableSmoothScrolling = true;
                    p_default.ScrollWheelController.SmoothVelocityFraction = 20;
                    p_default.ScrollWheelController.MinSmoothVelocity = 400;
                }

                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        /// <summary>
        /// Hands copySettingsFrom straight to the generic base constructor.
        /// </summary>
        public ScrollBox(ScrollBox copySettingsFrom) : base(copySettingsFrom)
        {
        }

        /// <summary>
        /// Copies from Default, building it on first use.
        /// </summary>
        public ScrollBox() : base(Default)
        {
        }
    }
}
