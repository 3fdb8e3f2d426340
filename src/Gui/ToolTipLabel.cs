using System;
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.ToolTips;
using Ixmeno.Graphics.Text;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A <see cref="Label"/> that implements <see cref="IToolTipDisplay"/> to provide a basic <see cref="Widget"/>
/// to display <see cref="IToolTipSource"/>s.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class ToolTipLabel : Label, IToolTipDisplay
{
  #region Children

  /// <summary>
  /// The <see cref="WidgetToolTipDisplayController"/> of this <see cref="ToolTipLabel"/>.
  /// </summary>
  [Serialize(Optional = true, ReadContentOnly = true)]
  public WidgetToolTipDisplayController ToolTipDisplayController { get; }

  #endregion

  #region Static Properties

  /// <summary>
  /// Built on first read of Default; assigning null to Default makes the next read build it again.
  /// </summary>
  private static ToolTipLabel p_default;

  /// <summary>
  /// The default <see cref="ToolTipLabel"/> values.
  /// </summary>
  public static ToolTipLabel Default
  {
    get
    {
      if (p_default == null)
      {
        // Built with null so it starts from plain defaults rather than copying from itself, which
        // would recurse back into this getter.
        p_default = new ToolTipLabel(null);
        p_default.CopySettingsFrom(Label.Default);

        p_default.NineSlice.Flags = NineSliceFlags.All;
        // Input over the tooltip is always blocked, so clicks on the tooltip do not reach the
        // widgets beneath it.
        p_default.InputBlockMode = InputBlockMode.Always;
        p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
        p_default.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
        // The tooltip grows with its text up to 200 units wide, matching PreferredHorizontalSpace
        // below; longer text then grows in height.
        p_default.AutoSize.MaxWidth = 200f;
        p_default.TextRenderer.HAlignment = HAlignment.Left;
        p_default.TextRenderer.VAlignment = VAlignment.Top;
        p_default.TextRenderer.Padding = new Borders(4f);
        // The last text stays in place when the source is cleared, so the tooltip does not go
        // blank while it is being hidden.
        p_default.ToolTipDisplayController.ClearTextWhenSourceCleared = false;
        p_default.ToolTipDisplayController.ToggleWidgetActive = true;
        p_default.ToolTipDisplayController.AutoPosition = true;
        p_default.ToolTipDisplayController.AutoRaise = true;
        // The tooltip's top-left corner is placed at the source's top-right corner, shifted 5
        // units further right by PositionOffset.
        p_default.ToolTipDisplayController.SourceCorner = Corner.TopRight;
        p_default.ToolTipDisplayController.ToolTipCorner = Corner.TopLeft;
        p_default.ToolTipDisplayController.PreferredHorizontalSpace = 200f;
        // float.MaxValue leaves vertical space unlimited, so only horizontal space limits where
        // the tooltip is placed.
        p_default.ToolTipDisplayController.PreferredVerticalSpace = float.MaxValue;
        p_default.ToolTipDisplayController.Delay = 0.5f;
        p_default.ToolTipDisplayController.PositionOffset = new Vector2(5f, 0f);
      }
      return p_default;
    }

    set => p_default = value;
  }

  #endregion

  #region Construction

  /// <summary>
  /// Constructs a new <see cref="ToolTipLabel"/> by copying settings from the given <see cref="ToolTipLabel"/>
  /// instance.
  /// </summary>
  /// <param name="copySettingsFrom">
  /// The <see cref="ToolTipLabel"/> whose settings should be copied into this new <see cref="ToolTipLabel"/>,
  /// or <c>null</c> to leave all values to their defaults.
  /// </param>
  public ToolTipLabel(ToolTipLabel copySettingsFrom) : base(null)
  {
    // The controller gets this label so that it can show, hide and move this label for each
    // source.
    ToolTipDisplayController = new WidgetToolTipDisplayController(this);
    Components.Add(ToolTipDisplayController);

    if (copySettingsFrom != null)
    {
      CopySettingsFrom(copySettingsFrom);
    }
  }

  /// <summary>
  /// Constructs a new <see cref="ToolTipLabel"/> with the default values.
  /// </summary>
  public ToolTipLabel() : this(Default)
  {
  }

  /// <summary>
  /// Copies the settings from the given <see cref="ToolTipLabel"/> into this <see cref="ToolTipLabel"/>.
  /// </summary>
  /// <param name="other">The <see cref="ToolTipLabel"/> being copied from.</param>
  public void CopySettingsFrom(ToolTipLabel other)
  {
    if (other == null)
      throw new ArgumentNullException(nameof(other));
    DoCopySettingsFrom(base.CopySettingsFrom, other,
      () => {
        ToolTipDisplayController.CopySettingsFrom(other.ToolTipDisplayController);
      });
  }

  /// <summary>
  /// Sets the current <see cref="IToolTipSource"/> for this <see cref="IToolTipDisplay"/>.
  /// </summary>
  /// <param name="source">
  /// The <see cref="IToolTipSource"/> currently providing display information for this
  /// <see cref="IToolTipDisplay"/>.
  /// </param>
  public void SetToolTipSource(IToolTipSource source)
  {
    // Forwarded to the controller, which holds the tooltip state.
    ToolTipDisplayController.SetToolTipSource(source);
  }

  /// <summary>
  /// Clears the current <see cref="IToolTipSource"/> for this <see cref="IToolTipDisplay"/>.
  /// </summary>
  /// <param name="currentSource">
  /// The <see cref="IToolTipSource"/> that is currently providing display information for this
  /// <see cref="IToolTipDisplay"/>, so that it may be cleared.
  /// </param>
  public void ClearToolTipSource(IToolTipSource currentSource)
  {
    // The source being cleared is passed along, so that a source which is no longer current does
    // not clear another source's tooltip.
    ToolTipDisplayController.ClearToolTipSource(currentSource);
  }

  #endregion
}
