using Ixmeno.Serialization;
using Ixmeno.Gui.Components.Children;

namespace Ixmeno.Gui
{
    /// <summary>
    /// Layout box widget holding generic widgets as children.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class LayoutBox : LayoutBox<Widget, Widget>
    {
        #region Settings

        /// <summary>
        /// The default layoutbox widget.
        /// </summary>
        static LayoutBox p_default = null;

        /// <summary>
        /// The default layoutbox widget.
        /// </summary>
        /// <value>The default.</value>
        public static new LayoutBox Default
        {
            get
            {
                // Create default settings?
                if (p_default == null)
                {
                    // Built with null to avoid recursion into Default.
                    p_default = new LayoutBox(null);
                    // Takes StaticWidget defaults, not the generic base LayoutBox defaults.
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    // By default, both docked and ordinary children are culled and clipped to the
                    // box.
                    p_default.DockedChildren.CullChildren = true;
                    p_default.DockedChildren.ClipChildren = true;
                    p_default.Children.CullChildren = true;
                    p_default.Children.ClipChildren = true;
                }

                // Return default style
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutBox"/> class.
        /// </summary>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="LayoutBox.Default"/>.</param>
        public LayoutBox(LayoutBox copySettingsFrom)
            : base(copySettingsFrom)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutBox"/> class.
        /// </summary>
        public LayoutBox()
            : base(Default)
        {
        }

        #endregion
    }
}
