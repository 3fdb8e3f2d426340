using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A thin line between menu items.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class MenuSeparator : StaticWidget
{
    private static MenuSeparator p_default;

    /// <summary>
    /// The default separator: a line one unit high with two units of room above and below.
    /// </summary>
    public static new MenuSeparator Default
    {
        get
        {
            if (p_default == null)
            {
                p_default = new MenuSeparator(null);
                p_default.CopySettingsFrom(StaticWidget.Default);
                p_default.Height = 5;
                // Only the centre is drawn, and the top and bottom borders leave it one unit high.
                p_default.NineSlice.Borders = new Borders(0, 2, 0, 2);
                p_default.NineSlice.Flags = NineSliceFlags.Center;
            }
            return p_default;
        }
        set => p_default = value;
    }

    public MenuSeparator(MenuSeparator copySettingsFrom) : base(null)
    {
        if (copySettingsFrom != null)
        {
            CopySettingsFrom(copySettingsFrom);
        }
    }

    public MenuSeparator() : this(Default)
    {
    }
}
