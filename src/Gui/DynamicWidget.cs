using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A widget that reacts to the mouse: it shows one of four nine-slices, picked by the input state
/// of its InputStateController.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class DynamicWidget : Widget
{
    private static DynamicWidget p_default;

    /// <summary>
    /// The default dynamic widget, built on first read: a thin grey frame that lightens while
    /// highlighted, darkens while pressed and fades while disabled.
    /// </summary>
    public static new DynamicWidget Default
    {
        get
        {
            if (p_default == null)
            {
                // Built with a null source so the constructor does not read Default again.
                var def = new DynamicWidget(null);
                def.CopySettingsFrom(Widget.Default);
                SetLook(def.StateNormalNineSlice, new Color(0.6f, 0.6f, 0.6f, 0.8f), new Color(0.4f, 0.4f, 0.4f, 0.8f));
                SetLook(def.StateHighlightedNineSlice, new Color(0.8f, 0.8f, 0.8f, 0.8f), new Color(0.5f, 0.5f, 0.5f, 0.8f));
                SetLook(def.StatePressedNineSlice, new Color(0.5f, 0.5f, 0.5f, 0.8f), new Color(0.3f, 0.3f, 0.3f, 0.8f));
                SetLook(def.StateDisabledNineSlice, new Color(0.4f, 0.4f, 0.4f, 0.5f), new Color(0.3f, 0.3f, 0.3f, 0.5f));
                // Like a static widget, it keeps the mouse from the widgets behind it.
                def.InputBlockMode = InputBlockMode.Always;
                p_default = def;
            }
            return p_default;
        }
        set => p_default = value;
    }

    /// <summary>
    /// Shown in the normal and inactive states.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetNineSlice StateNormalNineSlice { get; }

    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetNineSlice StateHighlightedNineSlice { get; }

    /// <summary>
    /// Shown while pressed by the mouse or by the hotkey.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetNineSlice StatePressedNineSlice { get; }

    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetNineSlice StateDisabledNineSlice { get; }

    /// <summary>
    /// Tracks hover, press, hotkey and disabled into the widget's input state.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetInputStateController InputStateController { get; }

    public DynamicWidget(DynamicWidget copySettingsFrom) : base(null)
    {
        StateNormalNineSlice = new WidgetNineSlice(this);
        Components.Add(StateNormalNineSlice);
        StateHighlightedNineSlice = new WidgetNineSlice(this);
        Components.Add(StateHighlightedNineSlice);
        StatePressedNineSlice = new WidgetNineSlice(this);
        Components.Add(StatePressedNineSlice);
        StateDisabledNineSlice = new WidgetNineSlice(this);
        Components.Add(StateDisabledNineSlice);
        InputStateController = new WidgetInputStateController();
        Components.Add(InputStateController);

        // Exactly one nine-slice is on in each input state.
        ComponentToggles[StateNormalNineSlice] = new InputStateToggle(InputStateController, InputState.Normal | InputState.Inactive);
        ComponentToggles[StateHighlightedNineSlice] = new InputStateToggle(InputStateController, InputState.Highlighted);
        ComponentToggles[StatePressedNineSlice] = new InputStateToggle(InputStateController, InputState.Pressed | InputState.HotkeyPressed);
        ComponentToggles[StateDisabledNineSlice] = new InputStateToggle(InputStateController, InputState.Disabled | InputState.InactiveDisabled);

        AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, StateNormalNineSlice, StateHighlightedNineSlice, StatePressedNineSlice, StateDisabledNineSlice);

        if (copySettingsFrom != null)
            CopySettingsFrom(copySettingsFrom);
    }

    public DynamicWidget() : this(Default)
    {
    }

    public void CopySettingsFrom(DynamicWidget other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
        {
            StateNormalNineSlice.CopySettingsFrom(other.StateNormalNineSlice);
            StateHighlightedNineSlice.CopySettingsFrom(other.StateHighlightedNineSlice);
            StatePressedNineSlice.CopySettingsFrom(other.StatePressedNineSlice);
            StateDisabledNineSlice.CopySettingsFrom(other.StateDisabledNineSlice);
            InputStateController.CopySettingsFrom(other.InputStateController);
        });
    }

    /// <summary>
    /// A one-unit frame of the border colour around a centre of the centre colour.
    /// </summary>
    private static void SetLook(WidgetNineSlice nineSlice, Color borderColor, Color centerColor)
    {
        nineSlice.CopyBordersFrom(new Sprite(null, borderColor, Vector2.Zero, Rect.Zero));
        nineSlice.CenterSprite.CopyFrom(new Sprite(null, centerColor, Vector2.Zero, Rect.Zero));
        nineSlice.Borders = new Borders(1, 1, 1, 1);
        nineSlice.Bleed = new Borders(0, 0, 0, 0);
        nineSlice.Flags = NineSliceFlags.All;
    }
}
