using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Draws the caret of a text selection as a bar centred on the caret position of a text renderer.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTextCaretRenderer : WidgetTextOverlayRenderer
{
    [Serialize(Optional = true)]
    public Color CaretColor { get; set; } = Color.Black;

    /// <summary>
    /// The width of the caret bar in UI units.
    /// </summary>
    [Serialize(Optional = true)]
    public float CaretWidth { get; set; } = 1;

    public WidgetTextCaretRenderer(WidgetTextRenderer textRenderer, TextSelectionProvider selection)
        : base(textRenderer, selection)
    {
    }

    public void CopySettingsFrom(WidgetTextCaretRenderer other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        CaretColor = other.CaretColor;
        CaretWidth = other.CaretWidth;
    }

    protected override void Draw(GraphicsManager gfx, Color colorScale)
    {
        Rect caret = _textRenderer.GetCaretRect(_selection.SelectionEnd);
        gfx.Draw(new Quad(new Rect(caret.X - CaretWidth / 2, caret.Y, CaretWidth, caret.Height), CaretColor * colorScale));
    }
}
