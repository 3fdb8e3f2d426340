/*
 * A toggle button that acts as a menu entry: it adds an icon area, drawn as a backing sprite plus
 * an icon sprite, and can report clicks to the menu that holds it. Two lazily built shared
 * instances supply the look for new items, one based on the check-style toggle and one on the
 * radio-style toggle, and the Style constructor picks between them. When CloseWhenClicked is set,
 * a click subscribes a one-shot handler to AfterFrameInput. That handler raises MenuItemClicked
 * and unsubscribes itself, so the menu hears of the click only when AfterFrameInput next fires.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Menus;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;
using System;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A toggling menu item.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class MenuToggleItem : ToggleButton, IClickableMenuItem, IMenuWithIcon
    {
        /// <summary>
        /// Backing stores for DefaultCheck and DefaultRadio. Each is null until first read, and
        /// assigning null through the setter makes the next read build a fresh instance.
        /// </summary>
        private static MenuToggleItem p_defaultCheck;
        private static MenuToggleItem p_defaultRadio;

        /// <summary>
        /// Private backing for the explicitly implemented MenuItemClicked event, kept as a field so
        /// OnAfterClickedFrameInput can raise it.
        /// </summary>
        private event EventHandler<EventArgs> e_menuItemClicked;

        /// <summary>
        /// The default toggle item for <see cref="ToggleButton.Style.Check"/> mode.
        /// </summary>
        public static MenuToggleItem DefaultCheck
        {
            get
            {
                // The item is built with null so the constructor copies nothing, which keeps this
                // getter from calling itself. The check look comes from ToggleButton.DefaultCheck
                // and is then overridden below for menu use.
                if (p_defaultCheck == null)
                {
                    p_defaultCheck = new MenuToggleItem(null);
                    p_defaultCheck.CopySettingsFrom(ToggleButton.DefaultCheck);
                    // Fixed 24-unit height with automatic width; the 24 by 24 icon box set below
                    // matches this height.
                    p_defaultCheck.Height = 24;
                    p_defaultCheck.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_defaultCheck.CloseWhenClicked = true;
                    p_defaultCheck.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultCheck.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultCheck.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultCheck.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultCheck.StateNormalTextRenderer.HAlignment = HAlignment.Left;
                    p_defaultCheck.StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
                    p_defaultCheck.StatePressedTextRenderer.HAlignment = HAlignment.Left;
                    p_defaultCheck.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
                    p_defaultCheck.StateNormalTextRenderer.OversizeMode = OversizeMode.None;
                    p_defaultCheck.StateHighlightedTextRenderer.OversizeMode = OversizeMode.None;
                    p_defaultCheck.StatePressedTextRenderer.OversizeMode = OversizeMode.None;
                    p_defaultCheck.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
                    // In every state the text is left aligned, has no oversize handling, and gets
                    // 8 units of padding on the left and right.
                    p_defaultCheck.StateNormalTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultCheck.StateHighlightedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultCheck.StatePressedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultCheck.StateDisabledTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultCheck.ToggleRectController.InnerRectSize = new Vector2(20, 20);
                    p_defaultCheck.IconRectController.BorderPadding = new Borders(0);
                    // The icon box is 24 by 24 on the left edge, clipped, with no border padding,
                    // while the toggle's own inner rect is 20 by 20.
                    p_defaultCheck.IconRectController.InnerRectSize = new Vector2(24, 24);
                    p_defaultCheck.IconRectController.InnerRectMode = InnerRectMode.Left;
                    p_defaultCheck.IconRectController.ClipInnerRect = true;
                    // The icon sprite starts inactive, while the backing is a flat colour sprite
                    // of 0.35 grey at 0.8 alpha.
                    p_defaultCheck.IconSprite.SelfActive = false;
                    p_defaultCheck.IconBackingSprite.CopySpriteFrom(new Sprite(null, new Color(0.35f, 0.35f, 0.35f, 0.8f), Vector2.Zero, Rect.Zero));
                }
                return p_defaultCheck;
            }
            set
            {
                p_defaultCheck = value;
            }
        }

        /// <summary>
        /// The default toggle item for <see cref="ToggleButton.Style.Radio"/> mode.
        /// </summary>
        public static MenuToggleItem DefaultRadio
        {
            get
            {
                // Built the same way as DefaultCheck but starting from ToggleButton.DefaultRadio;
                // every override below matches the check version value for value.
                if (p_defaultRadio == null)
                {
                    p_defaultRadio = new MenuToggleItem(null);
                    p_defaultRadio.CopySettingsFrom(ToggleButton.DefaultRadio);
                    p_defaultRadio.Height = 24;
                    p_defaultRadio.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_defaultRadio.CloseWhenClicked = true;
                    p_defaultRadio.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultRadio.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultRadio.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultRadio.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                    p_defaultRadio.StateNormalTextRenderer.HAlignment = HAlignment.Left;
                    p_defaultRadio.StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
                    p_defaultRadio.StatePressedTextRenderer.HAlignment = HAlignment.Left;
                    p_defaultRadio.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
                    p_defaultRadio.StateNormalTextRenderer.OversizeMode = OversizeMode.None;
                    p_defaultRadio.StateHighlightedTextRenderer.OversizeMode = OversizeMode.None;
                    p_defaultRadio.StatePressedTextRenderer.OversizeMode = OversizeMode.None;
                    p_defaultRadio.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
                    p_defaultRadio.StateNormalTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultRadio.StateHighlightedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultRadio.StatePressedTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultRadio.StateDisabledTextRenderer.Padding = new Borders(8, 0, 8, 0);
                    p_defaultRadio.ToggleRectController.InnerRectSize = new Vector2(20, 20);
                    p_defaultRadio.IconRectController.BorderPadding = new Borders(0);
                    p_defaultRadio.IconRectController.InnerRectSize = new Vector2(24, 24);
                    p_defaultRadio.IconRectController.InnerRectMode = InnerRectMode.Left;
                    p_defaultRadio.IconRectController.ClipInnerRect = true;
                    p_defaultRadio.IconSprite.SelfActive = false;
                    p_defaultRadio.IconBackingSprite.CopySpriteFrom(new Sprite(null, new Color(0.35f, 0.35f, 0.35f, 0.8f), Vector2.Zero, Rect.Zero));
                }
                return p_defaultRadio;
            }
            set
            {
                p_defaultRadio = value;
            }
        }

        /// <summary>
        /// Explicit implementation, so the event is reachable only through IClickableMenuItem; its
        /// handlers are stored in e_menuItemClicked.
        /// </summary>
        event EventHandler<EventArgs> IClickableMenuItem.MenuItemClicked
        {
            add
            {
                e_menuItemClicked += value;
            }
            remove
            {
                e_menuItemClicked -= value;
            }
        }

        /// <summary>
        /// True to close parent menus when this item is clicked.
        /// </summary>
        [Serialize(Optional = true)]
        public bool CloseWhenClicked { get; set; }

        /// <summary>
        /// The icon rect provider.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public InnerRectProvider IconRectController { get; }

        /// <summary>
        /// The icon sprite rendered in <see cref="Widget.RenderingLevel.Content2D"/>.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetSingleSprite IconSprite { get; }

        /// <summary>
        /// The icon backing sprite rendered in <see cref="Widget.RenderingLevel.Content2D"/>.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetSingleSprite IconBackingSprite { get; }

        /// <summary>
        /// Passes null to the base so the base copies no settings. The icon parts are then built on
        /// top of the base components, and settings are copied from copySettingsFrom only after
        /// they exist, because CopySettingsFrom writes into them.
        /// </summary>
        public MenuToggleItem(MenuToggleItem copySettingsFrom) : base(null)
        {
            Clicked += OnClicked;

            IconRectController = new InnerRectProvider(StateNormalNineSlice);
            // The space beside the icon asks for the largest desired size among the four state
            // text renderers, so the item is sized for whichever state's text needs the most room.
            IconRectController.RemainderContentsDesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, StateNormalTextRenderer, StateHighlightedTextRenderer, StatePressedTextRenderer, StateDisabledTextRenderer);
            IconBackingSprite = new WidgetSingleSprite(IconRectController);
            // The backing sprite is inserted just ahead of SelectedNineSlice in Components, while
            // the icon sprite is appended after every existing component.
            Components.Insert(Components.IndexOf(SelectedNineSlice), IconBackingSprite);
            IconSprite = new WidgetSingleSprite(IconRectController);
            Components.Add(IconSprite);

            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }
        public MenuToggleItem(Style style) : this(GetDefaultFor(style)) { }

        /// <summary>
        /// Throws on null. The base toggle settings go through DoCopySettingsFrom together with a
        /// lambda that copies CloseWhenClicked and the three icon parts. The icon parts are
        /// get-only, so they are copied into this item's own instances rather than replaced.
        /// </summary>
        public void CopySettingsFrom(MenuToggleItem other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                CloseWhenClicked = other.CloseWhenClicked;
                IconRectController.CopySettingsFrom(other.IconRectController);
                IconSprite.CopySettingsFrom(other.IconSprite);
                IconBackingSprite.CopySettingsFrom(other.IconBackingSprite);
            });
        }

        private void OnClicked(object sender, EventArgs e)
        {
            // Subscribes only when CloseWhenClicked is true; otherwise a click never raises
            // MenuItemClicked. Two clicks before AfterFrameInput fires add the handler twice, and
            // each run removes one copy, which gives two notifications.
            if (CloseWhenClicked) AfterFrameInput += OnAfterClickedFrameInput;
        }

        /// <summary>
        /// Maps Check and Radio to their shared defaults. Any other Style value throws
        /// NotSupportedException before the chained constructor runs.
        /// </summary>
        private static MenuToggleItem GetDefaultFor(Style style)
        {
            switch (style)
            {
                case Style.Check: return DefaultCheck;
                case Style.Radio: return DefaultRadio;
                default: throw new NotSupportedException($"Unknown mode '{style}'.");
            }
        }

        /// <summary>
        /// One-shot handler: it raises the click to the menu with empty args, then removes itself
        /// so later AfterFrameInput events do nothing until the next click.
        /// </summary>
        private void OnAfterClickedFrameInput(object o, EventArgs eventArgs)
        {
            e_menuItemClicked?.Invoke(this, EventArgs.Empty);
            AfterFrameInput -= OnAfterClickedFrameInput;
        }
    }
}
