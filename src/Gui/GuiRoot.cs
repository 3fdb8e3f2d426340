/*
 * Gives GuiRoot<TRoot> a SimpleBox root widget that fills the bounds, and holds the process-wide
 * UI scale and default audio group. Changing GlobalUIScale raises GlobalUIScaleChanged with a null
 * sender; each GuiRoot<TRoot> subscribes to it in its constructor and follows it unless it has an
 * override scale.
 */
using System;
using Ixmeno.Audio;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Events;

namespace Ixmeno.Gui
{
    public class GuiRoot : GuiRoot<SimpleBox>
    {
        public static event EventHandler<ValueChangedEventArgs<float>> GlobalUIScaleChanged;

        public static float GlobalUIScale
        {
            get => p_globalUiScale;
            set
            {
                // Zero or less is rejected because roots derive 1/scale from this value.
                if (value <= 0f)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (!value.Equals(p_globalUiScale))
                {
                    float oldScale = p_globalUiScale;
                    p_globalUiScale = value;

                    GlobalUIScaleChanged?.Invoke(null, new ValueChangedEventArgs<float>(oldScale, value));
                }
            }
        }

        private static float p_globalUiScale = 1f;

        public static AudioGroup GlobalDefaultAudioGroup { get; set; }

        /// <summary>
        /// Throws when the constructor ran with initSimpleBox false and no root widget has been
        /// assigned since; AddChild goes through this getter.
        /// </summary>
        public new SimpleBox RootWidget => base.RootWidget ?? throw new InvalidOperationException("No RootWidget set.");

        public GuiRoot(IRectProvider customBoundsProvider = null, bool initSimpleBox = true) : base(customBoundsProvider)
        {
            if (initSimpleBox)
            {
                // Assigning base.RootWidget attaches the box to the render tree and sets this as
                // its root and parent; the lines after it turn off its nine-slice drawing and
                // borders.
                base.RootWidget = new SimpleBox(null);
                base.RootWidget.AnchorRect = AnchorPresets.Fill;
                base.RootWidget.NineSlice.SelfActive = false;
                base.RootWidget.NineSlice.Flags = NineSliceFlags.None;
                base.RootWidget.NineSlice.Borders = new Borders(0f);
                base.RootWidget.InputBlockMode = InputBlockMode.Auto;
            }
        }

        public void AddChild(Widget child)
        {
            RootWidget.AddChild(child);
        }
    }
}
