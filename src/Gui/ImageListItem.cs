using System;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Serialization;

namespace Ixmeno.Gui
{
    /// <summary>
    /// Image list item widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class ImageListItem : ListItem, IImageWidget
    {
        #region Settings

        /// <summary>
        /// The default image list item widget.
        /// </summary>
        static ImageListItem p_default = null;

        /// <summary>
        /// The default image list item widget.
        /// </summary>
        /// <value>The default.</value>
        public new static ImageListItem Default
        {
            get
            {
                // Create default settings?
                if (p_default == null)
                {
                    // Built with null to avoid recursion into Default.
                    p_default = new ImageListItem((ImageListItem)null);
                    p_default.CopySettingsFrom(ListItem.Default);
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
        /// Initializes a new instance of the <see cref="ImageListItem"/> class.
        /// </summary>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="ImageListItem.Default"/>.</param>
        public ImageListItem(ImageListItem copySettingsFrom)
            : base(null)
        {
            // Create rect controller
            ImageRectController = new InnerRectProvider(StateNormalNineSlice);
            // The selected-state text is included so selecting an item does not resize it.
            ImageRectController.RemainderContentsDesiredSizeProvider =
                new DesiredSizeMultiProvider(
                    DesiredSizeMultiOperation.Max,
                    StateNormalTextRenderer,
                    StateHighlightedTextRenderer,
                    StatePressedTextRenderer,
                    StateDisabledTextRenderer,
                    SelectedTextRenderer);

            // Create image sprite
            ImageSprite = new WidgetSingleSprite(ImageRectController);

            // Add sprite
            int idx = Components.IndexOf(StateNormalTextRenderer);
            idx = Mathx.Min(idx, Components.IndexOf(StateHighlightedTextRenderer));
            // Repeats the highlighted lookup; taking the minimum twice gives the same result.
            idx = Mathx.Min(idx, Components.IndexOf(StateHighlightedTextRenderer));
            idx = Mathx.Min(idx, Components.IndexOf(StatePressedTextRenderer));
            idx = Mathx.Min(idx, Components.IndexOf(StateDisabledTextRenderer));
            idx = Mathx.Min(idx, Components.IndexOf(SelectedTextRenderer));

            Components.Insert(idx, ImageSprite);

            // Set state renderer rect providers
            StateNormalTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StateHighlightedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StatePressedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StateDisabledTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            // Selected text also shares the remainder area next to the image.
            SelectedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;

            // Set widget desired size provider
            AutoSize.DesiredSizeProvider =
                new DesiredSizeMultiProvider(
                    DesiredSizeMultiOperation.Add,
                    new DesiredSizeMultiProvider(
                        DesiredSizeMultiOperation.Max,
                        StateNormalNineSlice,
                        StateHighlightedNineSlice,
                        StatePressedNineSlice,
                        StateDisabledNineSlice,
                        SelectedNineSlice),
                    ImageRectController);

            // Copy settings
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageListItem"/> class.
        /// </summary>
        public ImageListItem() : this(Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageListItem"/> class.
        /// </summary>
        /// <param name="imageSprite">Image sprite.</param>
        /// <param name="copySettingsFrom">Copy settings from; otherwise; <c>null</c> to use <see cref="ImageListItem.Default"/>.</param>
        public ImageListItem(Graphics.ISprite imageSprite, ImageListItem copySettingsFrom)
            : this(copySettingsFrom)
        {
            ImageSprite.CopySpriteFrom(imageSprite);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageListItem"/> class.
        /// </summary>
        /// <param name="imageSprite">Image sprite.</param>
        public ImageListItem(Graphics.ISprite imageSprite)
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
        public void CopySettingsFrom(ImageListItem other)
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
