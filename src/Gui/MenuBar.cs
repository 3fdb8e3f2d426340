using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Masking;
using Ixmeno.Serialization;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Input;
using Ixmeno.Geometry;
using System;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.Components;

namespace Ixmeno.Gui;

/// <summary>
/// A static widget that holds widgets for creating a menu bar.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class MenuBar : StaticWidget {
    private static MenuBar p_default;
    public new static MenuBar Default {
        get {
            if (p_default == null) {
                // Built with null so that Default is not read again during creation; static-widget
                // settings are copied first and then overridden.
                p_default = new MenuBar(null);
                p_default.CopySettingsFrom(StaticWidget.Default);

                // It docks to the top at height 24 and lays categories left to right. Children
                // past the bar's bounds are culled and clipped rather than enlarging it.
                p_default.DockMode = DockMode.Top;
                p_default.Height = 24;
                p_default.NineSlice.Flags = NineSliceFlags.Center;
                p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight;
                p_default.Children.CullChildren = true;
                p_default.Children.ClipChildren = true;
            }
            return p_default;
        }
        set => p_default = value;
    }

    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetLayoutChildren<Widget> Children { get; }

    /// <summary>
    /// Creates a menu bar and copies settings from the specified menu bar.
    /// </summary>
    public MenuBar(MenuBar copySettingsFrom) : base(null) {
        // Children are laid out inside the nine slice, and the desired size adds the two, so the
        // bar's borders add to the space its categories need.
        Children = new WidgetLayoutChildren<Widget>(NineSlice);
        Components.Add(Children);

        AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
            DesiredSizeMultiOperation.Add,
            NineSlice,
            Children
        );

        if (copySettingsFrom != null) {
            CopySettingsFrom(copySettingsFrom);
        }
    }

    /// <summary>
    /// Creates a menu bar with default layout and widget sizes.
    /// </summary>
    public MenuBar() : this(Default) { }

    /// <summary>
    /// Copies settings from the specified menu bar.
    /// </summary>
    public void CopySettingsFrom(MenuBar other) {
        if (other == null) {
            throw new ArgumentNullException(nameof(other));
        }

        DoCopySettingsFrom(base.CopySettingsFrom, other, () => {
            Children.CopySettingsFrom(other.Children);
        });
    }

    /// <summary>
    /// Adds a category to the menu bar.
    /// </summary>
    public MenuCategory AddCategory(string name) {
        // Each category starts from MenuCategory defaults; the name only sets its text.
        MenuCategory category = new MenuCategory();
        category.Text = name;

        Children.Add(category);

        return category;
    }
    /// <summary>
    /// Adds a category to the menu bar using text provider.
    /// </summary>
    public MenuCategory AddCategory(ITextProvider name) {
        MenuCategory category = new MenuCategory();
        category.TextProvider = name;

        Children.Add(category);

        return category;
    }

    /// <summary>
    /// Adds a new category to the menu bar that uses a quick gui function as the delegate.
    /// </summary>
    public void AddQuickCategory(string name, QuickGuiCallback onQuickGui) {
        // The manager is added as a component of the category's menu box, so the callback's
        // widgets are built inside that box rather than on the bar.
        var category = AddCategory(name);
        var quickWidgetManager = new QuickWidgetManager(onQuickGui, category.MenuBox);
        category.MenuBox.Components.Add(quickWidgetManager);
    }
    /// <summary>
    /// Adds a new category to the menu bar that uses a quick gui function as the delegate.
    /// </summary>
    public void AddQuickCategory(ITextProvider name, QuickGuiCallback onQuickGui) {
        var category = AddCategory(name);
        var quickWidgetManager = new QuickWidgetManager(onQuickGui, category.MenuBox);
        category.MenuBox.Components.Add(quickWidgetManager);
    }
}
