using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Masking;
using Ixmeno.Serialization;
using System;

namespace Ixmeno.Gui;

/// <summary>
/// A static widget that holds child widgets and lays them out.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class LayoutBox<TChild, TDockedChild> : StaticWidget
    where TChild : Widget
    where TDockedChild : Widget {
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetDockedChildren<TDockedChild> DockedChildren { get; }
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetLayoutChildren<TChild> Children { get; }
    [Serialize(Optional = true, ReadContentOnly = true)]
    public NineSlicedMask ChildMask { get; }

    /// <summary>
    /// Creates a layout box and copies settings from the specified layout box.
    /// </summary>
    public LayoutBox(LayoutBox<TChild, TDockedChild> copySettingsFrom) : base(null) {
        DockedChildren = new WidgetDockedChildren<TDockedChild>(NineSlice);
        Components.Add(DockedChildren);

        // Children are laid out inside DockedChildren, so docked children are created and added
        // first and take their space before the layout children fill what remains.
        Children = new WidgetLayoutChildren<TChild>(DockedChildren);
        Components.Add(Children);

        ChildMask = new NineSlicedMask(NineSlice) {
            SelfActive = false
        };

        // The mask clips both docked and layout children to the nine slice; it starts inactive, so
        // nothing is clipped unless a copied setting turns it on.
        AddMask(ChildMask, DockedChildren, Children);

        // The desired size adds the nine slice to the docked children stacked around the layout
        // children, so borders and docked bars add to the size the laid-out content needs.
        DockedChildren.RemainderContentsDesiredSizeProvider = Children;
        AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
            DesiredSizeMultiOperation.Add,
            NineSlice,
            DockedChildren
        );

        // Settings are copied last, because the components they copy into must already exist.
        if (copySettingsFrom != null) {
            CopySettingsFrom(copySettingsFrom);
        }
    }

    /// <summary>
    /// Creates a layout box with a non-generic version type and copies settings from that type.
    /// </summary>
    public LayoutBox(LayoutBox copySettingsFrom) : this((LayoutBox<TChild, TDockedChild>)null) {
        if (copySettingsFrom != null) {
            CopySettingsFrom(copySettingsFrom);
        }
    }
    /// <summary>
    /// Creates a layout box with default layout settings.
    /// </summary>
    public LayoutBox() : this(LayoutBox.Default) { }

    /// <summary>
    /// Copies settings from another layout box.
    /// </summary>
    public void CopySettingsFrom<T, S>(LayoutBox<T, S> other)
        where T : Widget
        where S : Widget {
        if (other == null) {
            throw new ArgumentNullException(nameof(other));
        }

        // The base settings are copied through the base method and the components in the callback;
        // the copy fails on null rather than skipping.
        DoCopySettingsFrom(base.CopySettingsFrom, other, () => {
            DockedChildren.CopySettingsFrom(other.DockedChildren);
            Children.CopySettingsFrom(other.Children);

            ChildMask.CopySettingsFrom(other.ChildMask);
        });
    }

    /// <summary>
    /// Adds a child widget. Uses the layout manager of the children.
    /// </summary>
    public void AddChild(TChild child) {
        Children.Add(child);
    }
}
