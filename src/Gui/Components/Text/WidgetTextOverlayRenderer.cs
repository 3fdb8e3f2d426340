using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Draws something over a text renderer's rect for a text selection: the base of the caret and selection renderers.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public abstract class WidgetTextOverlayRenderer : WidgetComponent
{
    protected readonly WidgetTextRenderer _textRenderer;
    protected readonly TextSelectionProvider _selection;
    readonly DelegatedRenderNode _node;
    IRectProvider? _watchedRectProvider;

    /// <summary>
    /// True to cut the drawing off at the text renderer's rect.
    /// </summary>
    [Serialize(Optional = true)]
    public bool Clip { get; set; }

    protected WidgetTextOverlayRenderer(WidgetTextRenderer textRenderer, TextSelectionProvider selection)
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

    public void CopySettingsFrom(WidgetTextOverlayRenderer other)
    {
        base.CopySettingsFrom(other);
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
        if(!ShouldDraw)
            return;
        using var clipper = Clip ? gfx.PushClipperIntersect((IntRect)Root!.TransformToPixels(_textRenderer.RectProvider.ScreenRect)) : null;
        gfx.SetToMaterial(null);
        Draw(gfx, colorScale);
    }

    /// <summary>
    /// False when there is nothing to draw this frame.
    /// </summary>
    protected virtual bool ShouldDraw => true;

    /// <summary>
    /// Draws untextured quads, with the clipper set when <see cref="Clip"/> is on.
    /// </summary>
    protected abstract void Draw(GraphicsManager gfx, Color colorScale);
}
