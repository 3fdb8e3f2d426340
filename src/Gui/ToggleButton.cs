using System;
using System.Runtime.CompilerServices;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Toggles;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A <see cref="SelectableButton"/> that provides additional displays depending on whether it is selected.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ToggleButton : SelectableButton
{
  #region Children

  /// <summary>
  /// The <see cref="InnerRectProvider"/>  that controls the positions and sizes of the other inner
  /// rects in this <see cref="ToggleButton"/>.
  /// </summary>
  /// <remarks>
  /// By default, the <see cref="Rects.InnerRectProvider.RemainderRectProvider"/> of this
  /// <see cref="InnerRectProvider"/> will be given to the
  /// <see cref="StateNormalTextRenderer"/>, <see cref="StateHighlightedTextRenderer"/>,
  /// <see cref="StatePressedTextRenderer"/>, and <see cref="StateDisabledTextRenderer"/>.
  /// </remarks>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public InnerRectProvider ToggleRectController { get; }

  /// <summary>
  /// The <see cref="WidgetNineSlice"/> that is drawn over this <see cref="ToggleButton"/> when it is selected.
  /// </summary>
  /// <remarks>
  /// This <see cref="WidgetNineSlice"/> will be drawn over the
  /// <see cref="SelectableButton.StateNormalNineSlice"/> whenever
  /// <see cref="SelectableButton.SelectionController"/> is <see cref="SelectionController.IsSelected"/>
  /// and <see cref="Button.InputStateController"/> is not
  /// <see cref="Input.InputState.Disabled"/>/<see cref="Input.InputState.InactiveDisabled"/>.
  /// </remarks>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public WidgetNineSlice SelectedNineSlice { get; }

  /// <summary>
  /// The <see cref="WidgetNineSlice"/> that is drawn over this <see cref="ToggleButton"/> when it is not selected.
  /// </summary>
  /// <remarks>
  /// This <see cref="WidgetNineSlice"/> will be drawn over the
  /// <see cref="SelectableButton.StateNormalNineSlice"/> whenever
  /// <see cref="SelectableButton.SelectionController"/> is not <see cref="SelectionController.IsSelected"/>
  /// and <see cref="Button.InputStateController"/> is not
  /// <see cref="Input.InputState.Disabled"/>/<see cref="Input.InputState.InactiveDisabled"/>.
  /// </remarks>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public WidgetNineSlice DeselectedNineSlice { get; }

  /// <summary>
  /// The <see cref="WidgetNineSlice"/> that is drawn over this <see cref="ToggleButton"/> when it is selected and
  /// the <see cref="Button.InputStateController"/> is
  /// <see cref="Input.InputState.Disabled"/>/<see cref="Input.InputState.InactiveDisabled"/>.
  /// </summary>
  /// <remarks>
  /// This <see cref="WidgetNineSlice"/> will be drawn over the
  /// <see cref="SelectableButton.StateNormalNineSlice"/> whenever
  /// <see cref="SelectableButton.SelectionController"/> is <see cref="SelectionController.IsSelected"/>
  /// and <see cref="Button.InputStateController"/> is
  /// <see cref="Input.InputState.Disabled"/>/<see cref="Input.InputState.InactiveDisabled"/>.
  /// </remarks>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public WidgetNineSlice SelectedDisabledNineSlice { get; }

  /// <summary>
  /// The <see cref="WidgetNineSlice"/> that is drawn over this <see cref="ToggleButton"/> when it is not selected and
  /// the <see cref="Button.InputStateController"/> is
  /// <see cref="Input.InputState.Disabled"/>/<see cref="Input.InputState.InactiveDisabled"/>.
  /// </summary>
  /// <remarks>
  /// This <see cref="WidgetNineSlice"/> will be drawn over the
  /// <see cref="SelectableButton.StateNormalNineSlice"/> whenever
  /// <see cref="SelectableButton.SelectionController"/> is not <see cref="SelectionController.IsSelected"/>
  /// and <see cref="Button.InputStateController"/> is
  /// <see cref="Input.InputState.Disabled"/>/<see cref="Input.InputState.InactiveDisabled"/>.
  /// </remarks>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public WidgetNineSlice DeselectedDisabledNineSlice { get; }

  #endregion

  #region Style

  /// <summary>
  /// The styles of a <see cref="ToggleButton"/>.
  /// </summary>
  public enum Style
  {
    /// <summary>
    /// Shows a filled or empty check box and lets a second click deselect, as set up in
    /// DefaultCheck.
    /// </summary>
    Check,
    /// <summary>
    /// Shows a filled or empty radio mark and cannot be deselected by clicking it again, as set up
    /// in DefaultRadio.
    /// </summary>
    Radio,
    /// <summary>
    /// Shows a down arrow when selected and a right arrow when not, and allows deselecting, as set
    /// up in DefaultExpander.
    /// </summary>
    Expander
  }

  #endregion

  #region Static Properties

  /// <summary>
  /// Built on first read of DefaultCheck; assigning null to DefaultCheck makes the next read build
  /// it again.
  /// </summary>
  private static ToggleButton p_defaultCheck;

  /// <summary>
  /// The settings that ToggleButton(Style.Check) copies from. Changing this instance after it is
  /// built changes only buttons constructed afterwards, since they copy settings rather than keep a
  /// reference.
  /// </summary>
  public static ToggleButton DefaultCheck
  {
    get
    {
      if (p_defaultCheck == null)
      {
        // Built with null so it starts from plain defaults rather than copying from itself, which
        // would recurse back into this getter.
        p_defaultCheck = new ToggleButton(null);
        // Button.Default is copied first so that the toggle-specific settings below override its
        // general button look.
        p_defaultCheck.CopySettingsFrom(Button.Default);
        p_defaultCheck.Height = 32f;
        // The state nine-slices draw only their centre piece, so the button has no frame around
        // the toggle mark and text.
        p_defaultCheck.StateNormalNineSlice.Flags = NineSliceFlags.Center;
        p_defaultCheck.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultCheck.StatePressedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultCheck.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

        // Worked example: a 32-unit-high button with 2 units of padding leaves 28 units of height,
        // and the 24 x 24 toggle rect sits at the left of that space.
        p_defaultCheck.ToggleRectController.BorderPadding = new Borders(2f);
        p_defaultCheck.ToggleRectController.InnerRectSize = new Vector2(24f, 24f);
        p_defaultCheck.ToggleRectController.InnerRectMode = InnerRectMode.Left;
        // Clips the toggle mark to its 24 x 24 rect, so a sprite larger than that rect does not
        // spill over the text.
        p_defaultCheck.ToggleRectController.ClipInnerRect = true;

        p_defaultCheck.SelectedNineSlice.CenterSprite.CopyFrom(DefaultResources.CheckFull);
        p_defaultCheck.SelectedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultCheck.DeselectedNineSlice.CenterSprite.CopyFrom(DefaultResources.CheckEmpty);
        p_defaultCheck.DeselectedNineSlice.Flags = NineSliceFlags.Center;
        // The disabled sprite copies only the settings of the enabled sprite and is then tinted
        // gray, so the two disabled states look like faded versions of the enabled ones.
        p_defaultCheck.SelectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
                                                       p_defaultCheck.SelectedNineSlice.CenterSprite);
        p_defaultCheck.SelectedDisabledNineSlice.CenterSprite.VertexColor = Color.Gray;
        p_defaultCheck.SelectedDisabledNineSlice.Flags = NineSliceFlags.Center;
        p_defaultCheck.DeselectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
                                                         p_defaultCheck.DeselectedNineSlice.CenterSprite);
        p_defaultCheck.DeselectedDisabledNineSlice.CenterSprite.VertexColor = Color.Gray;
        p_defaultCheck.DeselectedDisabledNineSlice.Flags = NineSliceFlags.Center;

        // Lets a second click clear the check, which a check box needs.
        p_defaultCheck.SelectionController.EnableDeselect = true;
      }
      return p_defaultCheck;
    }

    set => p_defaultCheck = value;
  }

  /// <summary>
  /// Built on first read of DefaultRadio; assigning null to DefaultRadio makes the next read build
  /// it again.
  /// </summary>
  private static ToggleButton p_defaultRadio;

  public static ToggleButton DefaultRadio
  {
    get
    {
      if (p_defaultRadio == null)
      {
        p_defaultRadio = new ToggleButton(null);
        p_defaultRadio.CopySettingsFrom(Button.Default);
        p_defaultRadio.Height = 32f;
        p_defaultRadio.StateNormalNineSlice.Flags = NineSliceFlags.Center;
        p_defaultRadio.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultRadio.StatePressedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultRadio.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

        p_defaultRadio.ToggleRectController.BorderPadding = new Borders(2f);
        p_defaultRadio.ToggleRectController.InnerRectSize = new Vector2(24f, 24f);
        p_defaultRadio.ToggleRectController.InnerRectMode = InnerRectMode.Left;
        p_defaultRadio.ToggleRectController.ClipInnerRect = true;

        p_defaultRadio.SelectedNineSlice.CenterSprite.CopyFrom(DefaultResources.RadioFull);
        p_defaultRadio.SelectedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultRadio.DeselectedNineSlice.CenterSprite.CopyFrom(DefaultResources.RadioEmpty);
        p_defaultRadio.DeselectedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultRadio.SelectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
                                                       p_defaultRadio.SelectedNineSlice.CenterSprite);
        p_defaultRadio.SelectedDisabledNineSlice.CenterSprite.VertexColor = Color.Gray;
        p_defaultRadio.SelectedDisabledNineSlice.Flags = NineSliceFlags.Center;
        p_defaultRadio.DeselectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
                                                         p_defaultRadio.DeselectedNineSlice.CenterSprite);
        p_defaultRadio.DeselectedDisabledNineSlice.CenterSprite.VertexColor = Color.Gray;
        p_defaultRadio.DeselectedDisabledNineSlice.Flags = NineSliceFlags.Center;

        // Radio buttons cannot be cleared by clicking them again; only selecting another button in
        // the group changes the choice.
        p_defaultRadio.SelectionController.EnableDeselect = false;
      }
      return p_defaultRadio;
    }

    set => p_defaultRadio = value;
  }

  /// <summary>
  /// Built on first read of DefaultExpander; assigning null to DefaultExpander makes the next read
  /// build it again.
  /// </summary>
  private static ToggleButton p_defaultExpander;

  public static ToggleButton DefaultExpander
  {
    get
    {
      if (p_defaultExpander == null)
      {
        p_defaultExpander = new ToggleButton(null);
        p_defaultExpander.CopySettingsFrom(Button.Default);
        p_defaultExpander.Height = 32f;
        p_defaultExpander.StateNormalNineSlice.Flags = NineSliceFlags.Center;
        p_defaultExpander.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultExpander.StatePressedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultExpander.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

        p_defaultExpander.ToggleRectController.BorderPadding = new Borders(2f);
        p_defaultExpander.ToggleRectController.InnerRectSize = new Vector2(24f, 24f);
        p_defaultExpander.ToggleRectController.InnerRectMode = InnerRectMode.Left;
        p_defaultExpander.ToggleRectController.ClipInnerRect = true;

        // Down arrow when expanded (selected), right arrow when collapsed.
        p_defaultExpander.SelectedNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowDown);
        p_defaultExpander.SelectedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultExpander.DeselectedNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowRight);
        p_defaultExpander.DeselectedNineSlice.Flags = NineSliceFlags.Center;
        p_defaultExpander.SelectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
                                                         p_defaultExpander.SelectedNineSlice.CenterSprite);
        p_defaultExpander.SelectedDisabledNineSlice.CenterSprite.VertexColor = Color.Gray;
        p_defaultExpander.SelectedDisabledNineSlice.Flags = NineSliceFlags.Center;
        p_defaultExpander.DeselectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
                                                           p_defaultExpander.DeselectedNineSlice.CenterSprite);
        p_defaultExpander.DeselectedDisabledNineSlice.CenterSprite.VertexColor = Color.Gray;
        p_defaultExpander.DeselectedDisabledNineSlice.Flags = NineSliceFlags.Center;

        // Expanders must be able to collapse again, so deselection is allowed.
        p_defaultExpander.SelectionController.EnableDeselect = true;
      }
      return p_defaultExpander;
    }

    set => p_defaultExpander = value;
  }

  #endregion

  #region Construction

  /// <summary>
  /// Constructs a new <see cref="ToggleButton"/> by copying settings from the given <see cref="ToggleButton"/>
  /// instance.
  /// </summary>
  /// <param name="copySettingsFrom">
  /// The <see cref="ToggleButton"/> whose settings should be copied into this new <see cref="ToggleButton"/>,
  /// or <c>null</c> to leave all values to their defaults.
  /// </param>
  public ToggleButton(ToggleButton copySettingsFrom) : base(null)
  {
    // set up the rect controller
    ToggleRectController = new InnerRectProvider(StateNormalNineSlice);
    // The text area left over after the toggle rect is sized to the largest of the four state
    // texts, so switching state never changes the layout.
    ToggleRectController.RemainderContentsDesiredSizeProvider = new DesiredSizeMultiProvider(
      DesiredSizeMultiOperation.Max,
      StateNormalTextRenderer,
      StateHighlightedTextRenderer,
      StatePressedTextRenderer,
      StateDisabledTextRenderer);

    // set up the NineSlices
    SelectedNineSlice = new WidgetNineSlice(ToggleRectController);
    // All four overlays are added after the base button's components, so they draw on top of the
    // state nine-slices.
    Components.Add(SelectedNineSlice);
    DeselectedNineSlice = new WidgetNineSlice(ToggleRectController);
    Components.Add(DeselectedNineSlice);
    SelectedDisabledNineSlice = new WidgetNineSlice(ToggleRectController);
    Components.Add(SelectedDisabledNineSlice);
    DeselectedDisabledNineSlice = new WidgetNineSlice(ToggleRectController);
    Components.Add(DeselectedDisabledNineSlice);

    // The four toggles below split selection and disabled state into separate cases, so exactly
    // one of the four overlays is active in each combination.
    ComponentToggles[SelectedNineSlice] = new AndToggle(
      new SelectionStateToggle(SelectionController, true),
      new InputStateToggle(InputStateController,
                           ~(Ixmeno.Gui.Components.Input.InputState.Disabled |
                             Ixmeno.Gui.Components.Input.InputState.InactiveDisabled)));
    ComponentToggles[DeselectedNineSlice] = new AndToggle(
      new SelectionStateToggle(SelectionController, false),
      new InputStateToggle(InputStateController,
                           ~(Ixmeno.Gui.Components.Input.InputState.Disabled |
                             Ixmeno.Gui.Components.Input.InputState.InactiveDisabled)));
    ComponentToggles[SelectedDisabledNineSlice] = new AndToggle(
      new SelectionStateToggle(SelectionController, true),
      new InputStateToggle(InputStateController,
                           Ixmeno.Gui.Components.Input.InputState.Disabled |
                           Ixmeno.Gui.Components.Input.InputState.InactiveDisabled));
    ComponentToggles[DeselectedDisabledNineSlice] = new AndToggle(
      new SelectionStateToggle(SelectionController, false),
      new InputStateToggle(InputStateController,
                           Ixmeno.Gui.Components.Input.InputState.Disabled |
                           Ixmeno.Gui.Components.Input.InputState.InactiveDisabled));

    // set the ToggleButton's text providers
    StateNormalTextRenderer.RectProvider = ToggleRectController.RemainderRectProvider;
    // All four state texts share the same rect left over after the toggle mark, so the text never
    // overlaps the mark.
    StateHighlightedTextRenderer.RectProvider = ToggleRectController.RemainderRectProvider;
    StatePressedTextRenderer.RectProvider = ToggleRectController.RemainderRectProvider;
    StateDisabledTextRenderer.RectProvider = ToggleRectController.RemainderRectProvider;

    // set the ToggleButton's default size provider to check all four states and the rect controller
    AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
      DesiredSizeMultiOperation.Add,
      new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
                                   StateNormalNineSlice,
                                   StateHighlightedNineSlice,
                                   StatePressedNineSlice,
                                   StateDisabledNineSlice),
      ToggleRectController);

    // Settings are copied only after every component has been built, because copying writes into
    // those components.
    if (copySettingsFrom != null)
    {
      // Settings are copied last so that copied values override the constructor defaults set
      // above.
      CopySettingsFrom(copySettingsFrom);
    }
  }

  /// <summary>
  /// Constructs a new <see cref="ToggleButton"/> using the default values for the given <see cref="Style"/>.
  /// </summary>
  /// <param name="style">The <see cref="Style"/> of the <see cref="ToggleButton"/>.</param>
  public ToggleButton(Style style) : this(GetDefaultFor(style))
  {
  }

  /// <summary>
  /// Copies the settings from the given <see cref="ToggleButton"/> into this <see cref="ToggleButton"/>.
  /// </summary>
  /// <param name="other">The <see cref="ToggleButton"/> being copied from.</param>
  public void CopySettingsFrom(ToggleButton other)
  {
    if (other == null)
      throw new ArgumentNullException(nameof(other));
    // DoCopySettingsFrom runs the base copy as well as the lambda, so the state nine-slices and
    // text renderers are copied along with the toggle parts.
    DoCopySettingsFrom(base.CopySettingsFrom, other,
      () => {
        SelectedNineSlice.CopySettingsFrom(other.SelectedNineSlice);
        DeselectedNineSlice.CopySettingsFrom(other.DeselectedNineSlice);
        SelectedDisabledNineSlice.CopySettingsFrom(other.SelectedDisabledNineSlice);
        DeselectedDisabledNineSlice.CopySettingsFrom(other.DeselectedDisabledNineSlice);

        // The rect layout is copied after the nine-slices, which all read their rects from this
        // controller.
        ToggleRectController.CopySettingsFrom(other.ToggleRectController);
      });
  }

  #endregion

  #region Utilities

  /// <summary>
  /// Reading the Default* property here builds that default on first use.
  /// </summary>
  private static ToggleButton GetDefaultFor(Style style)
  {
    switch (style)
    {
      case Style.Check:
        return DefaultCheck;
      case Style.Radio:
        return DefaultRadio;
      case Style.Expander:
        return DefaultExpander;
      default:
        // This branch is reached only by a Style value cast from an integer outside the three
        // named members.
        throw new NotSupportedException($"Unknown style '{style}'.");
    }
  }

  #endregion
}
