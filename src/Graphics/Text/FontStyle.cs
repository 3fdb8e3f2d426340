namespace Ixmeno.Graphics.Text;

/// <summary>
/// Style flags of a font face; text markup turns them on and off with &lt;b&gt; and &lt;i&gt;.
/// </summary>
[Flags]
public enum FontStyle
{
    Regular = 0,
    Bold = 1,
    Italic = 2,
}
