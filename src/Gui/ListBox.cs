using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Selection;
using Ixmeno.Serialization;
using System.Linq;

namespace Ixmeno.Gui;

/// <summary>
/// A scroll box that has selectable items.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ListBox : ListBox<SelectableButton> {
    private static ListBox p_default;
    public new static ListBox Default {
        get {
            if (p_default == null) {
                // It is built with null so that the constructor does not read Default again while
                // Default is still being created.
                p_default = new ListBox(null);
                // The scroll box settings are copied first; the list-specific settings below then
                // override them.
                p_default.CopySettingsFrom(ScrollBox.Default);

                p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                p_default.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
                p_default.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
                // Scroll bars are shown only when needed and start inactive; the list is laid out
                // top to bottom.
                p_default.HorizontalScrollBar.SelfActive = false;
                p_default.VerticalScrollBar.SelfActive = false;
                // With DeselectPrevious, selecting an item deselects the earlier one, so
                // SelectedWidget normally finds zero or one item.
                p_default.SelectionManager.MaxSelectedMode = MaxSelectedMode.DeselectPrevious;
            }
            return p_default;
        }
        set => p_default = value;
    }

    /// <summary>
    /// Crates a list box and copies settings from the specified list box.
    /// </summary>
    public ListBox(ListBox copySettingsFrom) : base(copySettingsFrom) { }
    /// <summary>
    /// Crates a list box with default initial children and scroll bar settings.
    /// </summary>
    public ListBox() : base(Default) { }
}
