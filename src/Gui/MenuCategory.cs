using Ixmeno.Graphics.Text;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A menu bar entry: a flat button that opens its menu, MenuBox, below itself when clicked, and
/// closes it again when clicked while the menu is open.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class MenuCategory : Button
{
    private static MenuCategory p_default;

    /// <summary>
    /// Whether the menu was open when the current press began. The press itself closes the menu
    /// (it is outside it) before the click comes.
    /// </summary>
    private bool _menuWasOpenAtPress;

    /// <summary>
    /// The default menu category, built on first read from the button default.
    /// </summary>
    public static new MenuCategory Default
    {
        get
        {
            if (p_default == null)
            {
                p_default = new MenuCategory(null);
                p_default.CopySettingsFrom(Button.Default);
                p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                foreach (WidgetTextRenderer renderer in new[] { p_default.StateNormalTextRenderer, p_default.StateHighlightedTextRenderer, p_default.StatePressedTextRenderer, p_default.StateDisabledTextRenderer })
                {
                    renderer.OversizeMode = OversizeMode.None;
                    renderer.Padding = new Borders(8, 0, 8, 0);
                }
            }
            return p_default;
        }
        set => p_default = value;
    }

    /// <summary>
    /// The menu the category opens.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public ContextMenu MenuBox { get; }

    public MenuCategory(MenuCategory copySettingsFrom) : base(null)
    {
        MenuBox = new ContextMenu();
        InputStateController.StateChanged += OnInputStateChanged;
        Clicked += OnCategoryClicked;
        Deactivated += OnCategoryDeactivated;

        if (copySettingsFrom != null)
        {
            CopySettingsFrom(copySettingsFrom);
        }
    }

    public MenuCategory() : this(Default)
    {
    }

    public void CopySettingsFrom(MenuCategory other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
        {
            MenuBox.CopySettingsFrom(other.MenuBox);
        });
    }

    private void OnInputStateChanged(object sender, Events.ValueChangedEventArgs<InputState> e)
    {
        if ((e.NewValue & (InputState.Pressed | InputState.HotkeyPressed)) != 0 && (e.OldValue & (InputState.Pressed | InputState.HotkeyPressed)) == 0)
            _menuWasOpenAtPress = MenuBox.FocusController.IsFocused;
    }

    private void OnCategoryClicked(object sender, EventArgs e)
    {
        if (_menuWasOpenAtPress)
            MenuBox.FocusController.RelinquishFocus();
        else
            // The menu's top-left corner goes to this category's bottom-left corner.
            MenuBox.ShowNear(Root, ScreenRect, Corner.TopLeft, Corner.BottomLeft);
    }

    private void OnCategoryDeactivated(object sender, EventArgs e) => MenuBox.FocusController.RelinquishFocus();
}
