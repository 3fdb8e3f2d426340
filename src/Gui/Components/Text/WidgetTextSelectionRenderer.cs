/*
 * Highlights the current selection by asking the text renderer for the rectangles of the selected
 * character range and drawing one colored quad per rectangle. ShouldDraw reports false while the
 * selection is empty.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Draws a highlight behind the selected characters of a text renderer.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTextSelectionRenderer : WidgetTextOverlayRenderer
{
    [Serialize(Optional = true)]
    public Color HighlightColor { get; set; } = Color.Gray;

    public WidgetTextSelectionRenderer(WidgetTextRenderer textRenderer, TextSelectionProvider selection)
        : base(textRenderer, selection)
    {
    }

    public void CopySettingsFrom(WidgetTextSelectionRenderer other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        HighlightColor = other.HighlightColor;
    }

    protected override bool ShouldDraw => _selection.SelectionLength != 0;

    protected override void Draw(GraphicsManager gfx, Color colorScale)
    {
        // The caller's colorScale multiplies the highlight color once, before the loop, so every
        // quad shares one color.
        Color color = HighlightColor * colorScale;
        // The end index is start plus length. For example, start 4 with length 3 asks for the
        // characters from 4 to 7.
        foreach(Rect rect in _textRenderer.GetCharacterRects(_selection.SelectionStart, _selection.SelectionStart + _selection.SelectionLength))
            gfx.Draw(new Quad(rect, color));
    }
}
