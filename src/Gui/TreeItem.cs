using System;
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Selection;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A basic <see cref="TreeItem{TChild}"/> using <see cref="Widget"/>s as children.
/// </summary>
public class TreeItem : TreeItem<TreeItem>
{
  /// <summary>
  /// Built on first read of Default; assigning null to Default makes the next read build it again.
  /// </summary>
  private static TreeItem p_default;

  /// <summary>
  /// The default <see cref="TreeItem"/> settings.
  /// </summary>
  public static TreeItem Default
  {
    get
    {
      if (p_default == null)
      {
        p_default = new TreeItem(null);
        // A TreeItem is a LayoutBox, so the layout box defaults are the base that the settings
        // below override.
        p_default.CopySettingsFrom(LayoutBox.Default);

        p_default.NineSlice.Flags = NineSliceFlags.None;
        p_default.AutoSize.AutoHeightMode = AutoSizeMode.Enable;

        p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
        // Worked example: the 14-unit left padding indents each nesting level by 14 units, so a
        // third-level item starts 28 units in.
        p_default.Children.BorderPadding = new Borders(14f, 0f, 0f, 0f);

        p_default.ItemBox.CopySettingsFrom(LayoutBox.Default);
        // Docked at the top before the height is set, which docking would otherwise take over.
        p_default.ItemBox.DockMode = DockMode.Top;
        p_default.ItemBox.Height = 28f;
        p_default.ItemBox.NineSlice.Flags = NineSliceFlags.None;

        p_default.ShowToggle.CopySettingsFrom(ToggleButton.DefaultCheck);
        p_default.ShowToggle.DockMode = DockMode.Left;
        p_default.ShowToggle.Width = 28f;
        // Starts with input off; OnChildAdded turns it on once children exist, unless
        // ManualShowToggle is set.
        p_default.ShowToggle.SelfInputActive = false;
        p_default.ShowToggle.SelectedNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowDown);
        // Clearing the disabled sprites leaves a childless item with no arrow shown.
        p_default.ShowToggle.SelectedDisabledNineSlice.CenterSprite.CopyFrom(null);
        p_default.ShowToggle.DeselectedNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowRight);
        p_default.ShowToggle.DeselectedDisabledNineSlice.CenterSprite.CopyFrom(null);

        p_default.Item.CopySettingsFrom(ListItem.Default);
        // Item fills 0 to 100 percent of the ItemBox space that the docked toggle does not take.
        p_default.Item.PercentileRect = new Rect(0f, 0f, 100f, 100f);
      }
      return p_default;
    }

    set => p_default = value;
  }

  /// <summary>
  /// Constructs a new <see cref="TreeItem"/> by copying settings from the given <see cref="TreeItem"/> instance.
  /// </summary>
  /// <param name="copySettingsFrom">
  /// The <see cref="TreeItem"/> whose settings should be copied into this new <see cref="TreeItem"/>,
  /// or <c>null</c> to leave all values to their defaults.
  /// </param>
  public TreeItem(TreeItem copySettingsFrom) : base(copySettingsFrom)
  {
  }

  /// <summary>
  /// Constructs a new <see cref="TreeItem"/> with the default values.
  /// </summary>
  public TreeItem() : base(Default)
  {
  }
}

/// <summary>
/// A special configuration of a <see cref="LayoutBox"/> intended for use as an item in a widget tree, that is, a
/// list of <see cref="Widget"/>s that can offer child <see cref="Widget"/>s indented under them when their selection
/// state is set via a <see cref="ToggleButton"/>. In addition to containing the usual child <see cref="Widget"/>s
/// from a <see cref="LayoutBox"/>, a <see cref="TreeItem"/> will also have a single 'item', given in the form of
/// a <see cref="ListItem"/> to provide the central portion of the <see cref="TreeItem"/> that users can see, click,
/// and change the selection state of. In order to indictate to the user that there are child <see cref="Widget"/>s
/// to that <see cref="TreeItem"/> that can be shown, and to show or hide them to the user, there is also a
/// <see cref="ToggleButton"/> to the left of the <see cref="TreeItem"/>'s 'item' that will toggle the visibility
/// of any child <see cref="Widget"/>s when activated.
/// </summary>
/// <typeparam name="TChild">The type of child <see cref="Widget"/>s that the <see cref="TreeItem{TChild}"/> can contain.</typeparam>
[ReflectiveSerialization(Explicit = true)]
public class TreeItem<TChild> : LayoutBox<TChild, Widget>,
                                ISelectableWidget,
                                IModifiableTextProvider where TChild : Widget
{
  #region Children

  /// <summary>
  /// The <see cref="LayoutBox"/> docked at the top of this <see cref="TreeItem{TChild}"/> that holds the
  /// <see cref="ShowToggle"/> and the <see cref="Item"/>.
  /// </summary>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public LayoutBox ItemBox { get; }

  /// <summary>
  /// The <see cref="ToggleButton"/> that shows and hides the child <see cref="Widget"/>s of this
  /// <see cref="TreeItem{TChild}"/>.
  /// </summary>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public ToggleButton ShowToggle { get; }

  /// <summary>
  /// The <see cref="ListItem"/> that gives the <see cref="TreeItem{TType}"/> its body and clickable portion.
  /// </summary>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public ListItem Item { get; }

  #endregion

  #region ISelectableWidget

  /// <summary>
  /// Passes the manager on to the item and to every current selectable child, so that the whole
  /// subtree uses one manager.
  /// </summary>
  Components.Selection.ISelectionManager ISelectableWidget.SelectionManager
  {
    set
    {
      // The item's selection controller is the one moved onto this widget in the constructor.
      Item.SelectionController.SelectionManager = value;
      foreach (var child in Children)
      {
        if (child is ISelectableWidget selectableChild)
        {
          selectableChild.SelectionManager = value;
        }
      }
    }
  }

  /// <summary>
  /// An event raised whenever this <see cref="TreeItem{TChild}"/> is selected.
  /// </summary>
  /// <remarks>
  /// This <see cref="event"/> passes fowards to the corresponding <see cref="event"/> in the
  /// <see cref="Item"/>'s <see cref="SelectionController"/>.
  /// </remarks>
  public event EventHandler<EventArgs> Selected
  {
    // Handlers are attached to the item's controller, so they are raised when the item itself is
    // selected.
    add => Item.SelectionController.Selected += value;
    remove => Item.SelectionController.Selected -= value;
  }

  /// <summary>
  /// An event raised whenever this <see cref="TreeItem{TChild}"/> is deselected.
  /// </summary>
  /// <remarks>
  /// This <see cref="event"/> passes fowards to the corresponding <see cref="event"/> in the
  /// <see cref="Item"/>'s <see cref="SelectionController"/>.
  /// </remarks>
  public event EventHandler<EventArgs> Deselected
  {
    add => Item.SelectionController.Deselected += value;
    remove => Item.SelectionController.Deselected -= value;
  }

  /// <summary>
  /// True if this <see cref="TreeItem{TChild}"/> is selected, or false otherwise.
  /// </summary>
  /// <remarks>
  /// This peoperty passes through to the <see cref="Item"/>'s <see cref="SelectionController"/>.
  /// </remarks>
  [Serialize(Optional = true)]
  public bool IsSelected
  {
    // Selection is held by Item; this property only forwards to it.
    get => Item.IsSelected;
    set => Item.IsSelected = value;
  }

  #endregion

  #region ITextProvider

  /// <summary>
  /// An event that is called after <see cref="Text"/> is changed.
  /// </summary>
  /// <remarks>
  /// This event forward to the <see cref="Item"/>'s <see cref="Item.TextChanged"/>.
  /// </remarks>
  event EventHandler<Events.ValueChangedEventArgs<string>> ITextProvider.TextChanged
  {
    // Handlers are attached to Item, so they see the item's text changes.
    add => Item.TextChanged += value;
    remove => Item.TextChanged -= value;
  }

  /// <summary>
  /// The text of this <see cref="TreeItem{TChild}"/>.
  /// </summary>
  /// <remarks>
  /// This member passes through to the <see cref="Item"/> text.
  /// </remarks>
  [Serialize(Optional = true)]
  public string Text
  {
    get => Item.Text;
    set => Item.Text = value;
  }

  /// <summary>
  /// The <see cref="ITextProvider"/> of this <see cref="TreeItem{TChild}"/>.
  /// </summary>
  /// <remarks>
  /// This member passes through to the <see cref="Item"/> text.
  /// </remarks>
  [Serialize(Optional = true)]
  public ITextProvider TextProvider
  {
    get => Item.TextProvider;
    set => Item.TextProvider = value;
  }

  #endregion

  #region Properties

  /// <summary>
  /// If set to false, the input of the <see cref="ToggleButton"/> of this <see cref="TreeItem{TChild}"/> that shows
  /// and hides its child <see cref="Widget"/>s will be automatically enabled or disabled depending on whether there
  /// are any child <see cref="Widget"/>s whenever one is added or removed. If set to true, the show toggle is left
  /// as it is.
  /// </summary>
  [Serialize(Optional = true)]
  public bool ManualShowToggle { get; set; }

  #endregion

  #region Construction

  /// <summary>
  /// Constructs a new <see cref="TreeItem{TChild}"/> by copying settings from the given
  /// <see cref="TreeItem{TChild}"/> instance.
  /// </summary>
  /// <param name="copySettingsFrom">
  /// The <see cref="TreeItem{TChild}"/> whose settings should be copied into this new
  /// <see cref="TreeItem{TChild}"/>, or <c>null</c> to leave all values to their defaults.
  /// </param>
  public TreeItem(TreeItem copySettingsFrom) : base((LayoutBox<TChild, Widget>)null)
  {
    // Build order matters: ItemBox is docked first so that the children lay out below it.
    ItemBox = new LayoutBox(null);
    DockedChildren.Add(ItemBox);
    ShowToggle = new ToggleButton(null);
    ItemBox.DockedChildren.Add(ShowToggle);
    Item = new ListItem(null);
    ItemBox.AddChild(Item);
    // remove the Item's selection controller and move it onto this object instead
    Item.Components.Remove(Item.SelectionController);
    Components.Add(Item.SelectionController);

    Children.ChildAdded += OnChildAdded;
    Children.ChildRemoved += OnChildRemoved;

    // Children are shown only while ShowToggle is selected.
    ComponentToggles[Children] = new SelectionStateToggle(ShowToggle.SelectionController, true);

    if (copySettingsFrom != null)
    {
      CopySettingsFrom(copySettingsFrom);
    }
  }

  /// <summary>
  /// Constructs a new <see cref="TreeItem{TChild}"/> with the default values.
  /// </summary>
  public TreeItem() : this(TreeItem.Default)
  {
  }

  /// <summary>
  /// Copies the settings from the given <see cref="TreeItem{TChild}"/> into this <see cref="TreeItem{TChild}"/>.
  /// </summary>
  /// <param name="other">The <see cref="TreeItem{TChild}"/> being copied from.</param>
  public void CopySettingsFrom<T>(TreeItem<T> other) where T : Widget, ISelectableWidget
  {
    if (other == null)
      throw new ArgumentNullException(nameof(other));
    // The base copy runs with the LayoutBox type arguments before the tree-specific parts in the
    // lambda.
    DoCopySettingsFrom(base.CopySettingsFrom<T, Widget>, other,
      () => {
        ItemBox.CopySettingsFrom(other.ItemBox);
        ShowToggle.CopySettingsFrom(other.ShowToggle);
        Item.CopySettingsFrom(other.Item);
        // ManualShowToggle is copied last, after the toggle's own settings.
        ManualShowToggle = other.ManualShowToggle;
      });
  }

  #endregion

  #region Children

  private void OnChildAdded(object sender, ChildEventArgs<TChild> e)
  {
    if (e.Child is ISelectableWidget childSelectableWidget)
    {
      // A new child uses the same manager as this item, so selection stays unique across the whole
      // tree.
      childSelectableWidget.SelectionManager = Item.SelectionController.SelectionManager;
    }
    if (ManualShowToggle is false)
    {
      // Runs after every addition, so the toggle's input tracks whether any children exist.
      ShowToggle.SelfInputActive = Children.Count > 0;
    }
  }

  private void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
  {
    if (e.Child is ISelectableWidget childSelectableWidget)
    {
      // A removed child is deselected first, so the manager does not keep a selection that is no
      // longer in the tree.
      Item.SelectionController.SelectionManager?.DeselectWidget(e.Child);
      // The manager is cleared only after the deselection that still needs it.
      childSelectableWidget.SelectionManager = null;
    }
    if (ManualShowToggle is false)
    {
      ShowToggle.SelfInputActive = Children.Count > 0;
    }
  }

  #endregion
}
