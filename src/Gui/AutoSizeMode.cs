namespace Ixmeno.Gui;

/// <summary>
/// How a widget's desired size is used along one axis.
/// </summary>
public enum AutoSizeMode
{
    /// <summary>
    /// The desired size is not used; the widget keeps its own size.
    /// </summary>
    None,
    /// <summary>
    /// The desired size is worked out for the parent's use but not applied to the widget.
    /// </summary>
    CalculateOnly,
    /// <summary>
    /// The widget takes its desired size, unless its parent sets that axis itself.
    /// </summary>
    Enable
}
