using System;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    /// <summary>
    /// Image widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class Image : StaticWidget, IImageWidget
    {
        #region Settings

        /// <summary>
        /// The default image widget.
        /// </summary>
        static Image p_default = null;

        /// <summary>
        /// The default image widget.
        /// </summary>
        /// <value>The default.</value>
        public static Image Default
        {
            get
            {
                // Create default settings?
                if (p_default == null)
                {
                    // Built with null so the constructor does not read Default while it is still
                    // being created.
                    p_default = new Image((Image)null);
                    // Static widget settings are copied first; the image-specific defaults below
                    // then override them.
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.NineSlice.Flags = NineSliceFlags.None;
                    p_default.InputBlockMode = InputBlockMode.Auto;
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
        /// Gets the image sprite.
        /// </summary>
        /// <value>The image sprite.</value>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetSingleSprite Sprite { get; }

        #endregion

        #region IImageWidget Interface

        /// <summary>
        /// Gets the image sprite.
        /// </summary>
        /// <value>The sprite.</value>
        WidgetSingleSprite IImageWidget.ImageSprite => Sprite;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="Default"/>.</param>
        public Image(Image copySettingsFrom)
            : base(null)
        {
            // Create and add sprite
            Sprite = new WidgetSingleSprite(this);
            Components.Add(Sprite);

            // Give sprite desired size
            AutoSize.DesiredSizeProvider = Sprite;

            // Copy Settings
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        public Image() : this(Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="sprite">Image sprite.</param>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="Default"/>.</param>
        public Image(Graphics.ISprite sprite, Image copySettingsFrom)
            : this(copySettingsFrom)
        {
            // Sprite contents are copied after settings, so the given sprite is not overwritten by
            // the copied settings.
            Sprite.CopySpriteFrom(sprite);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="sprite">Image sprite.</param>
        public Image(Graphics.ISprite sprite)
            : this(Default)
        {
            Sprite.CopySpriteFrom(sprite);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Copies all settings from another widget.
        /// </summary>
        /// <param name="other"></param>
        /// <exception cref="ArgumentNullException">other;The other image widget is <c>null</c>.</exception>
        public void CopySettingsFrom(Image other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            
            // Base settings are copied through the base CopySettingsFrom before the sprite's
            // settings.
            DoCopySettingsFrom(
                base.CopySettingsFrom,
                other,
                () =>
                {
                    Sprite.CopySettingsFrom(other.Sprite);
                });
        }

        #endregion
    }
}
