using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Audio;
using Ixmeno.Gui.Components.Focus;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Menus;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Gui.Quick.Components;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A context menu (or submenu/dropdown) which pops up over other GUIs and has child <see cref="MenuItem"/> elements.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ContextMenu : ScrollBox
{

    private static ContextMenu p_default;
    public static ContextMenu Default
    {
        get
        {
            if (p_default == null)
            {
                // Passing null skips copying. The parameterless constructor would read Default
                // again and recurse.
                p_default = new(null);
                // Copies only the Widget-level settings of the scroll box default. The
                // menu-specific settings follow.
                p_default.CopySettingsFrom<Widget>(ScrollBox.Default);

                // Auto size enabled for both.
                p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                p_default.AutoSize.AutoHeightMode = AutoSizeMode.Enable;

                // Manual visibility, inital hidden.
                p_default.SelfActive = false;

                // Vertical list
                p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;

                // No scroll bar.
                p_default.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;     // When it overflows horizontally.
                p_default.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;        // When it overflows vertically.
                p_default.HorizontalScrollBar.SelfActive = false;      // Scroll bar is manually hidden.
                p_default.VerticalScrollBar.SelfActive = false;      // Scroll bar is manually hidden.

                // Rect settings
                p_default.RectController.RestrictAutoSizeBounds = true; // Don't go out of bounds.
                p_default.RectController.PreferredHorizontalSpace = float.MaxValue;
                p_default.RectController.PreferredVerticalSpace = float.MaxValue;

                // Defocus off click
                p_default.FocusController.EnableClickOutsideToDefocus = true;
                p_default.FocusController.EnableChainedWidgetChecking = true;

            }
            return p_default;
        }
        set
        {
            p_default = value;
        }
    }

    /// <summary>
    /// The object watching the rect and enforcing constraints related to where it should be.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetRelativeRectController RectController
    {
        get;
    }
    /// <summary>
    /// RectController places the menu relative to this rect. It starts empty, and ShowNear points
    /// it at the requested screen area.
    /// </summary>
    private readonly SimpleRectProvider _sourceRectProvider = new(Rect.Zero);

    /// <summary>
    /// The object watching when this widget is out-of-focus so it can be destroyed.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetMenuFocusController FocusController
    {
        get;
    }

    /// <summary>
    /// Plays an audio clip when this context menu is defocused.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetActiveStateAudio ActiveStateAudio
    {
        get;
    }

    #region Constructors
    /// <summary>
    /// Creates an instance of this <see cref="ContextMenu"/> and initializes it using the given widget.
    /// </summary>
    /// <param name="copySettingsFrom">
    /// The widget to copy settings from (can be null).
    /// </param>
    public ContextMenu(ContextMenu copySettingsFrom) : base(null)
    {
        // Field initializers run before this body, so _sourceRectProvider already exists when
        // handed over.
        RectController = new(_sourceRectProvider);
        Components.Add(RectController);
        FocusController = new(new(), Children);
        Components.Add(FocusController);

        ActiveStateAudio = new WidgetActiveStateAudio();
        Components.Add(ActiveStateAudio);

        // Keyed by the menu itself, so its focus state decides whether the whole menu is switched
        // on.
        ComponentToggles[this] = new FocusStateToggle(FocusController, true);

        // Losing focus starts removal from the root; see AttemptToRemoveFromRoot.
        FocusController.Defocused += OnDefocused;

        if (copySettingsFrom != null)
        {
            CopySettingsFrom(copySettingsFrom);
        }

    }

    /// <summary>
    /// Initializes an instance of this <see cref="ContextMenu"/> class.
    /// </summary>
    public ContextMenu() : this(Default)
    {
    }
    #endregion

    #region Methods

    /// <summary>
    /// Copies the settings from another <see cref="ContextMenu"/>.
    /// </summary>
    /// <param name="other">
    /// The other <see cref="ContextMenu"/>.
    /// </param>
    public void CopySettingsFrom(ContextMenu other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        DoCopySettingsFrom(CopySettingsFrom<Widget>, other, () =>
        {
            RectController.CopySettingsFrom(other.RectController);
            FocusController.CopySettingsFrom(other.FocusController);
            ActiveStateAudio.CopySettingsFrom(other.ActiveStateAudio);
        });
    }

    /// <summary>
    /// Shows this context menu near the specified coordinates.
    /// </summary>
    /// <param name="root">
    /// The root GUI.
    /// </param>
    /// <param name="screenRect">
    /// The globalized coordinates near which to show the context menu.
    /// </param>
    /// <param name="sourceCorner">
    /// The corner of this context menu which will be placed near the coordinate.
    /// </param>
    /// <param name="targetCorner">
    /// The corner of the screen in which to place near the coordinate.
    /// </param>
    public void ShowNear(IGuiRoot root, Rect screenRect, Corner sourceCorner = Corner.BottomLeft, Corner targetCorner = Corner.TopLeft)
    {
        
        // Corners are set before the menu joins the root, so its first placement already uses
        // them.
        if (root == null) throw new ArgumentNullException(nameof(root));
        RectController.SourceCorner = sourceCorner;
        RectController.TargetCorner = targetCorner;
        // Detaches from any current root first, so a repeated ShowNear does not leave the menu
        // registered with an old root. Root is null while the menu is not shown.
        Root?.RemoveDropTarget(this);
        root.AddDropTarget(this);
        // Focus is requested last, after the menu is attached and its source rect is set.
        _sourceRectProvider.ScreenRect = screenRect;
        FocusController.RequestFocus();

    }

    /// <summary>
    /// Shows this context menu near the specified screen coordinates.
    /// </summary>
    /// <param name="root">
    /// The root GUI.
    /// </param>
    /// <param name="screenLoc">
    /// The globalized coordinates near which to show the context menu.
    /// </param>
    public void ShowNear(IGuiRoot root, Vector2 screenLoc)
    {
        // A point becomes a 1 by 1 rect at that location, e.g. (200, 150) gives (200, 150, 1, 1),
        // and both corners are top-left.
        ShowNear(root, new(screenLoc, Vector2.One), Corner.TopLeft, Corner.TopLeft);
    }

    /// <summary>
    /// Shows this context menu near the cursor position.
    /// </summary>
    /// <param name="root">
    /// The root GUI.
    /// </param>
    public void ShowNearCursor(IGuiRoot root)
    {
        // Uses the root's UI mouse location, so the point is in the same coordinates ShowNear
        // expects.
        ShowNear(root, root.UIMouseLocation);
    }

    /// <summary>
    /// Shortcut method to immediately add and create a <see cref="MenuItem"/>.
    /// </summary>
    /// <param name="name">
    /// The name of this menu item.
    /// </param>
    /// <param name="icon">
    /// The icon sprite of this menu item.
    /// </param>
    /// <param name="onClicked">
    /// The callback to invoke when the menu item is clicked.
    /// </param>
    /// <returns>
    /// A new <see cref="MenuItem"/> added to this context menu.
    /// </returns>
    public MenuItem AddItem(string name, ISprite icon = null, EventHandler<EventArgs> onClicked = null)
    {

        MenuItem m = new();
        m.Text = name;
        // Without an icon, the sprite keeps whatever active state a new item has by default.
        if (icon != null)
        {
            m.IconSprite.SelfActive = true;
            m.IconSprite.CopySpriteFrom(icon);
        }
        if (onClicked != null)
        {
            m.Clicked += onClicked;
        }
        AddChild(m);
        return m;

    }

    /// <summary>
    /// Shortcut method to immediately add and create a <see cref="MenuItem"/>.
    /// </summary>
    /// <param name="name">
    /// The name of this menu item.
    /// </param>
    /// <param name="icon">
    /// The icon sprite of this menu item.
    /// </param>
    /// <param name="onClicked">
    /// The callback to invoke when the menu item is clicked.
    /// </param>
    /// <returns>
    /// A new <see cref="MenuItem"/> added to this context menu.
    /// </returns>
    public MenuItem AddItem(ITextProvider name, ISprite icon = null, EventHandler<EventArgs> onClicked = null)
    {

        MenuItem m = new();
        m.TextProvider = name;
        if (icon != null)
        {
            m.IconSprite.SelfActive = true;
            m.IconSprite.CopySpriteFrom(icon);
        }
        if (onClicked != null)
        {
            m.Clicked += onClicked;
        }
        AddChild(m);
        return m;

    }

    /// <summary>
    /// Shortcut method to immediately add and create a <see cref="MenuToggleItem"/>.
    /// </summary>
    /// <param name="style">
    /// The style which the toggle item will have.
    /// </param>
    /// <param name="name">
    /// The name of this menu item.
    /// </param>
    /// <param name="selected">
    /// Whether or not this item is initially selected.
    /// </param>
    /// <param name="icon">
    /// The icon sprite of this menu item.
    /// </param>
    /// <param name="onSelectedChanged">
    /// The callback to invoke when the menu item toggle is selected/deselected.
    /// </param>
    /// <returns>
    /// A new <see cref="MenuToggleItem"/> added to this context menu.
    /// </returns>
    public MenuToggleItem AddToggleItem(ToggleButton.Style style, string name, bool selected = false, ISprite icon = null, EventHandler<EventArgs> onSelectedChanged = null)
    {

        MenuToggleItem m = new(style);
        m.Text = name;
        // Selection is set before the callback is attached, so onSelectedChanged is not called for
        // the initial value.
        m.IsSelected = selected;
        if (icon != null)
        {
            m.IconSprite.SelfActive = true;
            m.IconSprite.CopySpriteFrom(icon);
        }
        if (onSelectedChanged != null)
        {
            // One callback serves both events. It must read IsSelected to tell selection from
            // deselection.
            m.SelectionController.Selected += onSelectedChanged;
            m.SelectionController.Deselected += onSelectedChanged;
        }
        AddChild(m);
        return m;

    }

    /// <summary>
    /// Shortcut method to immediately add and create a <see cref="MenuToggleItem"/>.
    /// </summary>
    /// <param name="style">
    /// The style which the toggle item will have.
    /// </param>
    /// <param name="name">
    /// The name of this menu item.
    /// </param>
    /// <param name="selected">
    /// Whether or not this item is initially selected.
    /// </param>
    /// <param name="icon">
    /// The icon sprite of this menu item.
    /// </param>
    /// <param name="onSelectedChanged">
    /// The callback to invoke when the menu item toggle is selected/deselected.
    /// </param>
    /// <returns>
    /// A new <see cref="MenuToggleItem"/> added to this context menu.
    /// </returns>
    public MenuToggleItem AddToggleItem(ToggleButton.Style style, ITextProvider name, bool selected = false, ISprite icon = null, EventHandler<EventArgs> onSelectedChanged = null)
    {

        MenuToggleItem m = new(style);
        m.TextProvider = name;
        // As above, the initial selection is applied before the callback is attached.
        m.IsSelected = selected;
        if (icon != null)
        {
            m.IconSprite.SelfActive = true;
            m.IconSprite.CopySpriteFrom(icon);
        }
        if (onSelectedChanged != null)
        {
            m.SelectionController.Selected += onSelectedChanged;
            m.SelectionController.Deselected += onSelectedChanged;
        }
        AddChild(m);
        return m;

    }

    /// <summary>
    /// Creates a sub category which contains other <see cref="MenuItem"/> items.
    /// </summary>
    /// <param name="name">
    /// The name of this menu item.
    /// </param>
    /// <param name="icon">
    /// The icon sprite of this menu item.
    /// </param>
    /// <returns>
    /// A new <see cref="MenuSubCategory"/> added to this context menu.
    /// </returns>
    public MenuSubCategory AddSubCategory(string name, ISprite icon = null)
    {

        MenuSubCategory m = new();
        m.Text = name;
        if (icon != null)
        {
            m.IconSprite.SelfActive = true;
            m.IconSprite.CopySpriteFrom(icon);
        }
        AddChild(m);
        return m;

    }

    /// <summary>
    /// Creates a sub category which contains other <see cref="MenuItem"/> items.
    /// </summary>
    /// <param name="name">
    /// The name of this menu item.
    /// </param>
    /// <param name="icon">
    /// The icon sprite of this menu item.
    /// </param>
    /// <returns>
    /// A new <see cref="MenuSubCategory"/> added to this context menu.
    /// </returns>
    public MenuSubCategory AddSubCategory(ITextProvider name, ISprite icon = null)
    {

        MenuSubCategory m = new();
        m.TextProvider = name;
        if (icon != null)
        {
            m.IconSprite.SelfActive = true;
            m.IconSprite.CopySpriteFrom(icon);
        }
        AddChild(m);
        return m;

    }

    /// <summary>
    /// Creates a sub category containing a quick GUI.
    /// </summary>
    /// <param name="name">
    /// The name of this menu item.
    /// </param>
    /// <param name="onQuickGui">
    /// The callback fired each frame to create the quick GUI.
    /// </param>
    /// <param name="icon">
    /// The icon sprite of this menu item.
    /// </param>
    public void AddQuickSubCategory(string name, QuickGuiCallback onQuickGui, ISprite icon = null)
    {
        MenuSubCategory m = AddSubCategory(name, icon: icon);
        // The quick GUI is built inside the submenu's MenuBox and is owned by the submenu item,
        // not by this menu.
        QuickWidgetManager q = new(onQuickGui, m.MenuBox);
        m.Components.Add(q);
    }

    /// <summary>
    /// Creates a sub category containing a quick GUI.
    /// </summary>
    /// <param name="name">
    /// The name of this menu item.
    /// </param>
    /// <param name="onQuickGui">
    /// The callback fired each frame to create the quick GUI.
    /// </param>
    /// <param name="icon">
    /// The icon sprite of this menu item.
    /// </param>
    public void AddQuickSubCategory(ITextProvider name, QuickGuiCallback onQuickGui, ISprite icon = null)
    {
        MenuSubCategory m = AddSubCategory(name, icon: icon);
        QuickWidgetManager q = new(onQuickGui, m.MenuBox);
        m.Components.Add(q);
    }

    /// <summary>
    /// Adds a seperator between menu items.
    /// </summary>
    /// <returns>
    /// A new seperator added to this context menu.
    /// </returns>
    public MenuSeparator AddSeparator()
    {
        MenuSeparator menuSeparator = new();
        AddChild(menuSeparator);
        return menuSeparator;
    }
    #endregion

    #region Event Handling
    void OnDefocused(object sender, EventArgs e)
    {
        // A menu that is not attached to any root has nothing to remove from.
        if (Root != null)
        {
            AttemptToRemoveFromRoot();
        }
    }

    void AttemptToRemoveFromRoot()
    {

        // Removal only happens once the menu is inactive. An active menu stays attached.
        if (SelfActive)
        {
            return;
        }
        // While rendering is still forced for the inactive menu, removal waits. The check is
        // retried before the next frame is drawn.
        if (ShouldForceWidgetRenderingWhenInactive(true))
        {

            BeforeFrameDraw += OnBeforeFrameDraw;
            return;

        }
        Root?.RemoveDropTarget(this);

    }

    void OnBeforeFrameDraw(object sender, EventArgs e)
    {
        // Unsubscribes before retrying, because the retry may subscribe again and the handler must
        // not stack up.
        BeforeFrameDraw -= OnBeforeFrameDraw;
        AttemptToRemoveFromRoot();
    }
    #endregion
}
