using System;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    /// <summary>
    /// Label widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class Label : StaticWidget, IModifiableTextProvider
    {
        #region Settings

        /// <summary>
        /// The default label widget.
        /// </summary>
        static Label p_default = null;

        /// <summary>
        /// The default label widget.
        /// </summary>
        /// <value>The default.</value>
        public static Label Default
        {
            get
            {
                // Create default settings?
                if (p_default == null)
                {
                    // Built with null so it does not read Default while it is being created.
                    p_default = new Label(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.NineSlice.Flags = NineSliceFlags.None;
                    p_default.InputBlockMode = InputBlockMode.Auto;
                    // These text defaults are set after the static widget settings are copied, so
                    // they override them.
                    p_default.TextRenderer.Font = Graphics.Text.Font.Default;
                    p_default.TextRenderer.Color = Graphics.Color.White;
                    p_default.TextRenderer.BackgroundColor = Graphics.Color.Zero;
                    p_default.TextRenderer.FontSize = 16;
                    p_default.TextRenderer.FontStyle = Graphics.Text.FontStyle.Regular;
                    p_default.TextRenderer.HAlignment = Graphics.Text.HAlignment.Center;
                    p_default.TextRenderer.VAlignment = Graphics.Text.VAlignment.Center;
                    p_default.TextRenderer.OversizeMode = Graphics.Text.OversizeMode.Wrap;
                    // Text is shown as written, with no markup formatting.
                    p_default.TextRenderer.XmlFormatting = false;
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

        #region Components

        /// <summary>
        /// Gets the text render.
        /// </summary>
        /// <value>The text render.</value>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetTextRenderer TextRenderer { get; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        [Serialize(Optional = true)]
        public string Text
        {
            get
            {
                return TextRenderer.Text;
            }
            set
            {
                TextRenderer.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the text provider.
        /// </summary>
        /// <value>The text provider.</value>
        [Serialize(Optional = true)]
        public ITextProvider TextProvider
        {
            get
            {
                return TextRenderer.TextProvider;
            }
            set
            {
                TextRenderer.TextProvider = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when text changed.
        /// </summary>
        public event EventHandler<Events.ValueChangedEventArgs<string>> TextChanged
        {
            add
            {
                // Handlers attach straight to the renderer, so they fire for any change to the
                // renderer's text.
                TextRenderer.TextChanged += value;
            }
            remove
            {
                TextRenderer.TextChanged -= value;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="Label"/> class.
        /// </summary>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="Label.Default"/>.</param>
        public Label(Label copySettingsFrom)
            : base(null)
        {
            // Default settings
            TextRenderer = new WidgetTextRenderer(this);
            Components.Add(TextRenderer);

            // Give desired size
            AutoSize.DesiredSizeProvider = TextRenderer;

            // Copy Settings
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Label"/> class.
        /// </summary>
        public Label() : this(Default)
        {
        }

        #endregion

        #region Clone

        /// <summary>
        /// Copies all settings from another widget.
        /// </summary>
        /// <param name="other"></param>
        /// <exception cref="ArgumentNullException">other;The other label widget is <c>null</c>.</exception>
        public void CopySettingsFrom(Label other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            
            DoCopySettingsFrom(
                base.CopySettingsFrom,
                other,
                () =>
                {
                    // Only the renderer's settings are copied; whether Text comes along depends on
                    // the renderer's own copy.
                    TextRenderer.CopySettingsFrom(other.TextRenderer);
                });
        }

        #endregion
    }
}
