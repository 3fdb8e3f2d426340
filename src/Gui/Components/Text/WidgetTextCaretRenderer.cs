using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Draws the caret of a text selection as a bar centred on the caret position of a text renderer.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTextCaretRenderer : WidgetComponent
{
    readonly WidgetTextRenderer _textRenderer;
    readonly TextSelectionProvider _selection;
    readonly DelegatedRenderNode _node;
    IRectProvider? _watchedRectProvider;

    [Serialize(Optional = true)]
    public Color CaretColor { get; set; } = Color.Black;

    /// <summary>
    /// The width of the caret bar in UI units.
    /// </summary>
    [Serialize(Optional = true)]
    public float CaretWidth { get; set; } = 1;

    /// <summary>
    /// True to cut the caret off at the text renderer's rect.
    /// </summary>
    [Serialize(Optional = true)]
    public bool Clip { get; set; }

    public WidgetTextCaretRenderer(WidgetTextRenderer textRenderer, TextSelectionProvider selection)
    {
        if(textRenderer == null)
            throw new ArgumentNullException(nameof(textRenderer));
        if(selection == null)
            throw new ArgumentNullException(nameof(selection));
        _textRenderer = textRenderer;
        _selection = selection;
        _node = new DelegatedRenderNode(OnRender);
        _renderNode.Add(_node);
    }

    public void CopySettingsFrom(WidgetTextCaretRenderer other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        CaretColor = other.CaretColor;
        CaretWidth = other.CaretWidth;
        Clip = other.Clip;
    }

    /// <summary>
    /// The node's bounds follow the text renderer's rect while the component is active.
    /// </summary>
    protected override void OnComponentActivated()
    {
        _watchedRectProvider = _textRenderer.RectProvider;
        _watchedRectProvider.ScreenRectChanged += OnScreenRectChanged;
        _node.Bounds = _watchedRectProvider.ScreenRect;
    }

    protected override void OnComponentDeactivated()
    {
        _watchedRectProvider!.ScreenRectChanged -= OnScreenRectChanged;
        _watchedRectProvider = null;
    }

    void OnScreenRectChanged(object? sender, RectEventArgs e) => _node.Bounds = _watchedRectProvider!.ScreenRect;

    void OnRender(GraphicsManager gfx, Color colorScale)
    {
        Rect caret = _textRenderer.GetCaretRect(_selection.SelectionEnd);
        using var clipper = Clip ? gfx.PushClipperIntersect((IntRect)Root!.TransformToPixels(_textRenderer.RectProvider.ScreenRect)) : null;
        gfx.SetToMaterial(null);
        gfx.Draw(new Quad(new Rect(caret.X - CaretWidth / 2, caret.Y, CaretWidth, caret.Height), CaretColor * colorScale));
    }
}
