using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Draws a highlight behind the selected characters of a text renderer.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTextSelectionRenderer : WidgetComponent
{
    readonly WidgetTextRenderer _textRenderer;
    readonly TextSelectionProvider _selection;
    readonly DelegatedRenderNode _node;
    IRectProvider? _watchedRectProvider;

    [Serialize(Optional = true)]
    public Color HighlightColor { get; set; } = Color.Gray;

    /// <summary>
    /// True to cut the highlight off at the text renderer's rect.
    /// </summary>
    [Serialize(Optional = true)]
    public bool Clip { get; set; }

    public WidgetTextSelectionRenderer(WidgetTextRenderer textRenderer, TextSelectionProvider selection)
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

    public void CopySettingsFrom(WidgetTextSelectionRenderer other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        HighlightColor = other.HighlightColor;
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
        if(_selection.SelectionLength == 0)
            return;
        using var clipper = Clip ? gfx.PushClipperIntersect((IntRect)Root!.TransformToPixels(_textRenderer.RectProvider.ScreenRect)) : null;
        gfx.SetToMaterial(null);
        Color color = HighlightColor * colorScale;
        foreach(Rect rect in _textRenderer.GetCharacterRects(_selection.SelectionStart, _selection.SelectionStart + _selection.SelectionLength))
            gfx.Draw(new Quad(rect, color));
    }
}
