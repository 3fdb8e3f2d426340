/*
 * Hands rendering of a widget area to a user callback through a DelegatedRenderNode added to the
 * component's render node. While the component is active, a weak subscription to the rect provider
 * keeps the node's Bounds equal to the screen rect, and UI scale changes refresh them too. At draw
 * time the node calls back into this component, which converts the screen rect to pixels and
 * passes both rects to the callback.
 */
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Serialization;
using Ixmeno.Gui.Components.Rects;

namespace Ixmeno.Gui.Components.Graphics;

[ReflectiveSerialization(Explicit = true)]
public class WidgetDelegatedRenderer : WidgetComponent
{
    readonly DelegatedRenderNode _delegatedRenderNode;

    RenderCallback? p_renderCallback;
    [Serialize(Optional = true)]
    public RenderCallback? RenderCallback
    {
        get => p_renderCallback;
        set
        {
            // The node always receives the same forwarding method, so replacing one non-null
            // callback with another leaves the node untouched; only null detaches it.
            if(value != p_renderCallback)
            {
                p_renderCallback = value;
                if(p_renderCallback != null)
                    _delegatedRenderNode.Callback = OnRenderCallback;
                else
                    _delegatedRenderNode.Callback = null;
            }
        }
    }

    IRectProvider p_rectProvider;
    public IRectProvider RectProvider
    {
        get => p_rectProvider;
        [MemberNotNull(nameof(p_rectProvider))]
        set
        {
            if(value == null)
                throw new ArgumentNullException(nameof(value));
            if(value != p_rectProvider)
            {
                Rect? oldRect = null;
                // Subscriptions exist only while the component is active, so an inactive component
                // just stores the provider and OnComponentActivated subscribes later.
                if(p_rectProvider != null && IsActive)
                {
                    // RectProvider still returns the old provider here, because the field is
                    // assigned afterward.
                    WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(RectProvider, "ScreenRectChanged", OnScreenRectOrUIScaleChanged, false);
                    oldRect = p_rectProvider.ScreenRect;
                }
                p_rectProvider = value;
                if(IsActive)
                {
                    WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(RectProvider, "ScreenRectChanged", OnScreenRectOrUIScaleChanged, false);
                    var newRect = p_rectProvider.ScreenRect;
                    // Bounds are refreshed only when the new rect differs from the old one. When
                    // nothing was subscribed, oldRect is null and the refresh always runs.
                    if(oldRect != newRect)
                        OnScreenRectOrUIScaleChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
                }
            }
        }
    }

    public WidgetDelegatedRenderer(RenderCallback? renderCallback, IRectProvider rectProvider)
    {
        if(rectProvider == null)
            throw new ArgumentNullException(nameof(rectProvider));
        _delegatedRenderNode = new DelegatedRenderNode(null);
        _renderNode.Add(_delegatedRenderNode);
        RenderCallback = renderCallback;
        RectProvider = rectProvider;
    }

    protected override void OnComponentActivated()
    {
        WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(RectProvider, "ScreenRectChanged", OnScreenRectOrUIScaleChanged, false);
        OnScreenRectOrUIScaleChanged(null, null);
    }

    protected override void OnComponentDeactivated() => WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(RectProvider, "ScreenRectChanged", OnScreenRectOrUIScaleChanged, false);

    protected internal override void OnUIScaleChanged(float newScale) => OnScreenRectOrUIScaleChanged(null, null);

    void OnScreenRectOrUIScaleChanged(object? sender, RectEventArgs? rectEventArgs)
    {
        _delegatedRenderNode.Bounds = RectProvider.ScreenRect;
    }

    void OnRenderCallback(GraphicsManager gfx, Ixmeno.Graphics.Color vertexColorScale)
    {
        if(RenderCallback != null)
        {
            var screenRect = RectProvider.ScreenRect;
            // The GUI-space rect is converted into whole pixels, and the callback receives both
            // the pixel rect and the original screen rect.
            IntRect pixelRect = (IntRect)Root.TransformToPixels(screenRect);
            RenderCallback.Invoke(gfx, pixelRect, screenRect, vertexColorScale);
        }
    }
}
