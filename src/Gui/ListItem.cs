/*
 * Defines a list item: a selectable button with extra components that show only while it is
 * selected. The constructor adds a selected-state nine slice and text renderer, wires visibility
 * toggles so the selected and unselected looks exclude each other, and sums nine-slice and text
 * sizes for auto-sizing. Settings are copied only after all of this exists. Default is built
 * lazily from Button.Default, then given left-aligned text and a tinted selected look.
 */
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Serialization;
using System;
using H = Ixmeno;
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Selection;
using Ixmeno.Gui.Components.Text;

namespace Ixmeno.Gui;

/// <summary>
/// A selectable button.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ListItem : SelectableButton {
    /// <summary>
    /// Cached template built on the first read of Default. The setter replaces it, so later
    /// parameterless ListItem instances copy from whatever it holds.
    /// </summary>
    private static ListItem p_default;
    public new static ListItem Default {
        get {
            if (p_default == null) {
                // Uses the null-argument constructor, because the parameterless one reads Default
                // again while p_default is still null and would recurse without end.
                p_default = new ListItem(null);
                p_default.CopySettingsFrom(Button.Default);

                p_default.Height = 28f;
                p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

                // Each of the four state renderers gets left alignment, no oversize handling and 3
                // units of padding on every side, so the text does not shift when the state
                // changes.
                p_default.StateNormalTextRenderer.HAlignment = HAlignment.Left;
                p_default.StateNormalTextRenderer.OversizeMode = OversizeMode.None;
                p_default.StateNormalTextRenderer.Padding = new Borders(3f);
                p_default.StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
                p_default.StateHighlightedTextRenderer.OversizeMode = OversizeMode.None;
                p_default.StateHighlightedTextRenderer.Padding = new Borders(3f);
                p_default.StatePressedTextRenderer.HAlignment = HAlignment.Left;
                p_default.StatePressedTextRenderer.OversizeMode = OversizeMode.None;
                p_default.StatePressedTextRenderer.Padding = new Borders(3f);
                p_default.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
                p_default.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
                p_default.StateDisabledTextRenderer.Padding = new Borders(3f);

                // The selected slice starts as a copy of the normal slice. Its borders are then
                // set to an opaque colour, and its center to the same colour at 0.5 alpha.
                p_default.SelectedNineSlice.CopySettingsFrom(p_default.StateNormalNineSlice);
                p_default.SelectedNineSlice.CopyBordersFrom(new Sprite(null, new Color(1, 1, 0, 1), Vector2.Zero, Rect.Zero));
                p_default.SelectedNineSlice.CenterSprite.CopyFrom(new Sprite(null, new Color(1, 1, 0, 0.5f), Vector2.Zero, Rect.Zero));
                p_default.SelectedNineSlice.Flags = NineSliceFlags.Center;

                p_default.SelectedTextRenderer.CopySettingsFrom(p_default.StateNormalTextRenderer);

                p_default.SelectionController.EnableDeselect = false;
            }
            return p_default;
        }
        set => p_default = value;
    }

    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetNineSlice SelectedNineSlice { get; }
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetTextRenderer SelectedTextRenderer { get; }

    /// <summary>
    /// Creates a list item and copies settings from the specified list item.
    /// </summary>
    public ListItem(ListItem copySettingsFrom) : base(default) {
        SelectedNineSlice = new WidgetNineSlice(this);
        // Inserted at StateNormalTextRenderer's index instead of appended, so the selected nine
        // slice comes before the text renderers in component order.
        Components.Insert(Components.IndexOf(StateNormalTextRenderer), SelectedNineSlice);
        SelectedTextRenderer = new WidgetTextRenderer(StateNormalNineSlice);
        Components.Add(SelectedTextRenderer);

        // Selected components turn on only while selected. Normal, highlighted and pressed toggles
        // are wrapped in an AndToggle with the not-selected test, so they hide during selection.
        // The disabled components keep their original toggles.
        ComponentToggles[SelectedNineSlice] = new SelectionStateToggle(SelectionController, true);
        ComponentToggles[StateNormalNineSlice] = new AndToggle(
            new SelectionStateToggle(SelectionController, false),
            ComponentToggles[StateNormalNineSlice]
        );
        ComponentToggles[StateHighlightedNineSlice] = new AndToggle(
            new SelectionStateToggle(SelectionController, false),
            ComponentToggles[StateHighlightedNineSlice]
        );
        ComponentToggles[StatePressedNineSlice] = new AndToggle(
            new SelectionStateToggle(SelectionController, false),
            ComponentToggles[StatePressedNineSlice]
        );

        // The text renderers follow the same scheme as the nine slices above.
        ComponentToggles[SelectedTextRenderer] = new SelectionStateToggle(SelectionController, true);
        ComponentToggles[StateNormalTextRenderer] = new AndToggle(
            new SelectionStateToggle(SelectionController, false),
            ComponentToggles[StateNormalTextRenderer]
        );
        ComponentToggles[StateHighlightedTextRenderer] = new AndToggle(
            new SelectionStateToggle(SelectionController, false),
            ComponentToggles[StateHighlightedTextRenderer]
        );
        ComponentToggles[StatePressedTextRenderer] = new AndToggle(
            new SelectionStateToggle(SelectionController, false),
            ComponentToggles[StatePressedTextRenderer]
        );

        // Desired size is the largest of the five nine slices plus the largest of the five text
        // renderers. For example, slice sizes of 6 and 8 with text sizes of 40 give 8 + 40 = 48.
        AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
            DesiredSizeMultiOperation.Add,
            new DesiredSizeMultiProvider(
                DesiredSizeMultiOperation.Max,
                StateNormalNineSlice,
                StateHighlightedNineSlice,
                StatePressedNineSlice,
                StateDisabledNineSlice,
                SelectedNineSlice
            ),
            new DesiredSizeMultiProvider(
                DesiredSizeMultiOperation.Max,
                StateNormalTextRenderer,
                StateHighlightedTextRenderer,
                StatePressedTextRenderer,
                StateDisabledTextRenderer,
                SelectedTextRenderer
            )
        );

        // Copies Text into SelectedTextRenderer on every change, so the selected state shows the
        // same text as the other states.
        TextChanged += (a, b) => {
            SelectedTextRenderer.Text = Text;
        };

        // Runs last so the copy can reach SelectedNineSlice and SelectedTextRenderer, which the
        // steps above create.
        if (copySettingsFrom != null) {
            CopySettingsFrom(copySettingsFrom);
        }
    }
    /// <summary>
    /// Creates a list item with default text, sizes and colours.
    /// </summary>
    public ListItem() : this(Default) { }

    /// <summary>
    /// Copies settings from the specified list item.
    /// </summary>
    public void CopySettingsFrom(ListItem other) {
        if (other == null) {
            throw new ArgumentNullException(nameof(other));
        }

        // Passes the base copy plus a callback that copies the two selected-state components.
        DoCopySettingsFrom(base.CopySettingsFrom, other, () => {
            SelectedNineSlice.CopySettingsFrom(other.SelectedNineSlice);
            SelectedTextRenderer.CopySettingsFrom(other.SelectedTextRenderer);
        });
    }
}
