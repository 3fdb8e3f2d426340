using Ixmeno.Geometry;
using Ixmeno.Graphics.Text;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Menus;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A menu item: a flat button with room for an icon at its left. Clicking it closes its menus
/// when CloseWhenClicked is set.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class MenuItem : Button, IClickableMenuItem, IMenuWithIcon
{
    private static MenuItem p_default;

    private event EventHandler<EventArgs> e_menuItemClicked;

    /// <summary>
    /// The default menu item, built on first read from the button default.
    /// </summary>
    public static new MenuItem Default
    {
        get
        {
            if (p_default == null)
            {
                // Passing null skips copying; the button settings are copied explicitly instead.
                p_default = new MenuItem(null);
                p_default.CopySettingsFrom(Button.Default);
                p_default.Height = 24;
                p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                p_default.CloseWhenClicked = true;
                // Flat rows: only the centres of the state nine-slices are drawn.
                p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                foreach (WidgetTextRenderer renderer in new[] { p_default.StateNormalTextRenderer, p_default.StateHighlightedTextRenderer, p_default.StatePressedTextRenderer, p_default.StateDisabledTextRenderer })
                {
                    renderer.HAlignment = HAlignment.Left;
                    renderer.OversizeMode = OversizeMode.None;
                    renderer.Padding = new Borders(8, 0, 8, 0);
                }
                // A 24 by 24 icon space at the left, as for menu toggle items, so the texts of
                // both kinds line up; the icon is hidden until one is given.
                p_default.IconRectController.BorderPadding = new Borders(0);
                p_default.IconRectController.InnerRectSize = new Vector2(24, 24);
                p_default.IconRectController.InnerRectMode = InnerRectMode.Left;
                p_default.IconRectController.ClipInnerRect = true;
                p_default.IconSprite.SelfActive = false;
            }
            return p_default;
        }
        set => p_default = value;
    }

    /// <summary>
    /// Raised after the frame's input in which the item was clicked, when CloseWhenClicked is set.
    /// </summary>
    event EventHandler<EventArgs> IClickableMenuItem.MenuItemClicked
    {
        add => e_menuItemClicked += value;
        remove => e_menuItemClicked -= value;
    }

    /// <summary>
    /// True to close the menus this item is in when it is clicked.
    /// </summary>
    [Serialize(Optional = true)]
    public bool CloseWhenClicked { get; set; }

    /// <summary>
    /// Splits the item into the icon rect and the rest, where the text goes.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public InnerRectProvider IconRectController { get; }

    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetSingleSprite IconSprite { get; }

    public MenuItem(MenuItem copySettingsFrom) : base(null)
    {
        Clicked += OnClicked;

        IconRectController = new InnerRectProvider(StateNormalNineSlice);
        IconRectController.RemainderContentsDesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, StateNormalTextRenderer, StateHighlightedTextRenderer, StatePressedTextRenderer, StateDisabledTextRenderer);
        IconSprite = new WidgetSingleSprite(IconRectController);
        Components.Add(IconSprite);
        StateNormalTextRenderer.RectProvider = IconRectController.RemainderRectProvider;
        StateHighlightedTextRenderer.RectProvider = IconRectController.RemainderRectProvider;
        StatePressedTextRenderer.RectProvider = IconRectController.RemainderRectProvider;
        StateDisabledTextRenderer.RectProvider = IconRectController.RemainderRectProvider;

        // The icon rect's desired size already holds the texts beside the icon.
        AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add, new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, StateNormalNineSlice, StateHighlightedNineSlice, StatePressedNineSlice, StateDisabledNineSlice), IconRectController);

        if (copySettingsFrom != null)
        {
            CopySettingsFrom(copySettingsFrom);
        }
    }

    public MenuItem() : this(Default)
    {
    }

    public void CopySettingsFrom(MenuItem other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
        {
            CloseWhenClicked = other.CloseWhenClicked;
            IconRectController.CopySettingsFrom(other.IconRectController);
            IconSprite.CopySettingsFrom(other.IconSprite);
        });
    }

    private void OnClicked(object sender, EventArgs e)
    {
        // Deferred until the frame's input is done, so the menus close without disturbing the
        // click still being handled.
        if (CloseWhenClicked) AfterFrameInput += OnAfterClickedFrameInput;
    }

    private void OnAfterClickedFrameInput(object sender, EventArgs e)
    {
        AfterFrameInput -= OnAfterClickedFrameInput;
        RaiseMenuItemClicked();
    }

    /// <summary>
    /// Tells the menus this item is in that it was clicked, so that they close.
    /// </summary>
    private protected void RaiseMenuItemClicked() => e_menuItemClicked?.Invoke(this, EventArgs.Empty);
}
