using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Selection;
using Ixmeno.Serialization;
using System;
using System.Linq;

namespace Ixmeno.Gui;

/// <summary>
/// A scroll box that has selectable items.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ListBox<TChild> : ScrollBox<TChild>, ListBox<TChild>.IHasListBox
    where TChild : Widget, ISelectableWidget {
    [Serialize(Optional = true, ReadContentOnly = true)]
    public SelectionManager SelectionManager { get; }

    /// <summary>
    /// Returns null when nothing is selected and throws when more than one item is selected;
    /// setting null clears the whole selection.
    /// </summary>
    public TChild SelectedWidget {
        get {
            if (SelectionManager.SelectedCount == 0) {
                return null;
            } else if (SelectionManager.SelectedCount == 1) {
                return (TChild)SelectionManager.First();
            } else {
                throw new InvalidOperationException("Multiple widgets are selected.");
            }
        }
        set {
            if (value != null) {
                SelectionManager.SetSelectedWidget(value);
            } else {
                SelectionManager.ClearSelected();
            }
        }
    }

    /// <summary>
    /// Creates a list box and copies settings from the specified list box.
    /// </summary>
    public ListBox(ListBox<TChild> copySettingsFrom) : base((ScrollBox<TChild>)null) {
        // Each list gets its own SelectionManager, and only its settings are copied, so selected
        // state is never shared between lists.
        SelectionManager = new SelectionManager();
        // The handlers are hooked before settings are copied, so any child added during the copy
        // is also wired to this list's selection.
        Children.ChildAdded += OnChildAdded;
        Children.ChildRemoved += OnChildRemoved;

        if (copySettingsFrom != null) {
            CopySettingsFrom(copySettingsFrom);
        }
    }
    /// <summary>
    /// Creates a list box and copes settings from a non-generic version of a list box.
    /// </summary>
    public ListBox(ListBox copySettingsFrom) : this((ListBox<TChild>)null) {
        if (copySettingsFrom != null) {
            CopySettingsFrom(copySettingsFrom);
        }
    }
    /// <summary>
    /// Creates a list box with defaults for default scroll bar visibility and layout.
    /// </summary>
    public ListBox() : this(ListBox.Default) { }

    /// <summary>
    /// Copies settings from the specified list box.
    /// </summary>
    public void CopySettingsFrom<T>(ListBox<T> other)
        where T : Widget, ISelectableWidget {
        if (other == null) {
            throw new ArgumentNullException(nameof(other));
        }

        DoCopySettingsFrom(base.CopySettingsFrom, other, () => {
            SelectionManager.CopySettingsFrom(other.SelectionManager);
        });
    }

    ListBox<TChild> IHasListBox.GetListBox() => this;

    /// <summary>
    /// Added children share the list's manager, which is what keeps their selection exclusive
    /// inside one list.
    /// </summary>
    private void OnChildAdded(object sender, ChildEventArgs<TChild> e) {
        e.Child.SelectionManager = SelectionManager;
    }
    /// <summary>
    /// A removed child is deselected before it is detached, so the manager never keeps a widget
    /// that is no longer in the list.
    /// </summary>
    private void OnChildRemoved(object sender, ChildEventArgs<TChild> e) {
        SelectionManager.DeselectWidget(e.Child);
        e.Child.SelectionManager = null;
    }

    public interface IHasListBox {
        ListBox<TChild> GetListBox();
    }
}
