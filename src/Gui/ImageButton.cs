using System;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Serialization;
namespace Ixmeno.Gui
{
    /// <summary>
    /// Image button widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class ImageButton : Button, IImageWidget
    {
        #region Settings

        /// <summary>
        /// The default image button widget.
        /// </summary>
        static ImageButton p_default = null;

        /// <summary>
        /// The default image widget.
        /// </summary>
        /// <value>The default.</value>
        public new static ImageButton Default
        {
            get
            {
                // Create default settings?
                if (p_default == null)
                {
                    // Built with null so it does not read Default while Default is being created.
                    p_default = new ImageButton((ImageButton)null);
                    // Base button settings are copied first, then image-specific defaults are set
                    // on top.
                    p_default.CopySettingsFrom(Button.Default);
                    p_default.ImageRectController.InnerRectMode = InnerRectMode.Fill;
                    p_default.ImageSprite.ScaleMode = Graphics.SpriteScaleMode.FitMaintainAspect;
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
        /// Gets the image rect controller.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public InnerRectProvider ImageRectController { get; }

        /// <summary>
        /// Gets the image sprite.
        /// </summary>
        /// <value>The image sprite.</value>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetSingleSprite ImageSprite { get; }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageButton"/> class.
        /// </summary>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="ImageButton.Default"/>.</param>
        public ImageButton(ImageButton copySettingsFrom)
            : base(null)
        {
            // Create rect controller
            ImageRectController = new InnerRectProvider(StateNormalNineSlice);
            // The text area takes the largest size of the four state texts, so switching state
            // never changes the button's size.
            ImageRectController.RemainderContentsDesiredSizeProvider =
                new DesiredSizeMultiProvider(
                    DesiredSizeMultiOperation.Max,
                    StateNormalTextRenderer,
                    StateHighlightedTextRenderer,
                    StatePressedTextRenderer,
                    StateDisabledTextRenderer);

            // Create image sprite
            ImageSprite = new WidgetSingleSprite(ImageRectController);

            // Add sprite
            int idx = Mathx.Min(
                Mathx.Min(Components.IndexOf(StateNormalTextRenderer), Components.IndexOf(StateHighlightedTextRenderer)),
                Mathx.Min(Components.IndexOf(StatePressedTextRenderer), Components.IndexOf(StateDisabledTextRenderer)));

            Components.Insert(idx, ImageSprite);

            // Set state renderer rect providers
            StateNormalTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StateHighlightedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StatePressedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StateDisabledTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;

            // Set widget desired size provider
            AutoSize.DesiredSizeProvider =
                new DesiredSizeMultiProvider(
                    DesiredSizeMultiOperation.Add,
                    new DesiredSizeMultiProvider(
                        DesiredSizeMultiOperation.Max,
                        StateNormalNineSlice,
                        StateHighlightedNineSlice,
                        StatePressedNineSlice,
                        StateDisabledNineSlice),
                    ImageRectController);

            // Copy settings
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageButton"/> class.
        /// </summary>
        public ImageButton() : this(Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageButton"/> class.
        /// </summary>
        /// <param name="imageSprite">Image sprite.</param>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="ImageButton.Default"/>.</param>
        public ImageButton(Graphics.ISprite imageSprite, ImageButton copySettingsFrom)
            : this(copySettingsFrom)
        {
            ImageSprite.CopySpriteFrom(imageSprite);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageButton"/> class.
        /// </summary>
        /// <param name="imageSprite">Image sprite.</param>
        public ImageButton(Graphics.ISprite imageSprite)
            : this(Default)
        {
            ImageSprite.CopySpriteFrom(imageSprite);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Copies all settings from another widget.
        /// </summary>
        /// <param name="other"></param>
        /// <exception cref="ArgumentNullException">other;The other image widget is <c>null</c>.</exception>
        public void CopySettingsFrom(ImageButton other)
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
                    ImageRectController.CopySettingsFrom(other.ImageRectController);
                    ImageSprite.CopySettingsFrom(other.ImageSprite);
                });
        }

        #endregion
    }
}
