/*
 * Draws a SceneViewport inside a widget and passes input to it, keeping the viewport's pixel
 * region matched to a rect provider's screen rect. While the component is active, it holds weak
 * subscriptions to the provider's ScreenRectChanged and, if enabled, to the widget's
 * AfterFrameInput; deactivation removes both. Activation, UI scale changes, provider swaps,
 * viewport swaps and render-target toggles all route into OnScreenRectOrUIScaleChanged, which
 * recomputes Viewport.Region and the render node's bounds. Drawing runs through a
 * DelegatedRenderNode whose callback is set only while a viewport exists. It either draws straight
 * to the screen or draws to a pooled render target that is then drawn back as a quad.
 */
using System.Diagnostics.CodeAnalysis;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Scene2D;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Scene;

[ReflectiveSerialization(Explicit = true)]
public class WidgetSceneViewportController : WidgetComponent
{
    /// <summary>
    /// Child of _renderNode, added in the constructor. Its callback and IsEnabled decide whether
    /// the viewport is drawn, and its Bounds follow the screen rect.
    /// </summary>
    private readonly DelegatedRenderNode _viewportRenderNode;

    private SceneViewport? p_viewport;
    private IRectProvider p_rectProvider;

    private bool p_enableViewportInput = true;
    private bool p_useRenderTarget;

    public SceneViewport? Viewport
    {
        get => p_viewport;
        set
        {
            if (value != p_viewport)
            {
                p_viewport = value;

                if (p_viewport != null)
                {
                    // The callback is attached here and detached when the viewport becomes null,
                    // which lets OnRenderViewport assume Viewport is non-null.
                    _viewportRenderNode.Callback = OnRenderViewport;

                    // During construction RectProvider is still null because Viewport is assigned
                    // first. While inactive the recompute is skipped, and OnComponentActivated
                    // performs it later.
                    if (RectProvider != null && IsActive)
                        OnScreenRectOrUIScaleChanged(null, null);
                }
                else
                {
                    _viewportRenderNode.Callback = null;
                }
            }
        }
    }

    public IRectProvider RectProvider
    {
        get => p_rectProvider;
        [MemberNotNull(nameof(p_rectProvider))]
        set
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            if (value != p_rectProvider)
            {
                // Stays null when the component is inactive or has no previous provider, so no
                // previous rect takes part in the comparison below.
                var oldRect = default(Rect?);

                if (p_rectProvider is not null && IsActive)
                {
                    // this.RectProvider still returns the old provider at this point, so the old
                    // subscription is removed before the field is replaced.
                    Events.WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(this.RectProvider, nameof(this.RectProvider.ScreenRectChanged), OnScreenRectOrUIScaleChanged);
                    oldRect = p_rectProvider.ScreenRect;
                }

                p_rectProvider = value;

                if (IsActive)
                {
                    Events.WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(this.RectProvider, nameof(this.RectProvider.ScreenRectChanged), OnScreenRectOrUIScaleChanged);
                    var newRect = p_rectProvider.ScreenRect;

                    // The handler ignores both the sender and the event args and rereads
                    // RectProvider.ScreenRect. Passing the new provider and rects here only
                    // mirrors a real change event.
                    if (!Extensions.Equals(oldRect, newRect))
                        OnScreenRectOrUIScaleChanged(p_rectProvider, new RectEventArgs(p_rectProvider.ScreenRect, oldRect));
                }
            }
        }
    }

    /// <summary> If false, the viewport will not be drawn </summary>
    [Serialize(Optional = true)]
    public bool EnableViewportDraw { get => _viewportRenderNode.IsEnabled; set => _viewportRenderNode.IsEnabled = value; }
    /// <summary> If false, the viewport will not receive input </summary>
    [Serialize(Optional = true)]
    public bool EnableViewportInput
    {
        get => p_enableViewportInput;
        set
        {
            if (value != p_enableViewportInput)
            {
                p_enableViewportInput = value;
                // Only rewires AfterFrameInput while active. When inactive, the flag alone decides
                // what OnComponentActivated subscribes, which keeps subscribe and unsubscribe
                // balanced.
                if (IsActive)
                {
                    if (p_enableViewportInput)
                        Widget!.AfterFrameInput += OnInputViewport;
                    else
                        Widget!.AfterFrameInput -= OnInputViewport;
                }
            }
        }
    }
    /// <summary> If true, rendering will be performed onto a rendertarget, and then blitted onto the screen. </summary>
    [Serialize(Optional = true)]
    public bool UseRenderTarget {
        get => p_useRenderTarget;
        set
        {
            if (value != p_useRenderTarget)
            {
                p_useRenderTarget = value;
                // Switching modes moves Region between an on-screen pixel rect and an origin-based
                // one, so it has to be recomputed right away.
                if (IsActive)
                    OnScreenRectOrUIScaleChanged(null, null);
            }
        }
    }
    /// <summary>
    /// If true, rendertarget will be initialized with a depth/stencil buffer. <br />
    /// Only used if <see cref="UseRenderTarget"/> is true.
    /// </summary>
    [Serialize(Optional = true)]
    public bool RenderTargetDepthStencil { get; set; }

    public WidgetSceneViewportController(SceneViewport? viewport, IRectProvider rectProvider)
    {
        if (rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));

        // The constructor makes no event subscriptions; OnComponentActivated does that.
        _viewportRenderNode = new DelegatedRenderNode(null);
        _renderNode.Add(_viewportRenderNode);

        // Order matters: the viewport is assigned while the rect provider is still null, so the
        // viewport setter computes no region here.
        Viewport = viewport;
        RectProvider = rectProvider;
    }

    /// <summary>
    /// Copies only the flags. The viewport and rect provider of this instance are left unchanged.
    /// </summary>
    public void CopySettingsFrom(WidgetSceneViewportController other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));

        base.CopySettingsFrom(other);

        EnableViewportDraw = other.EnableViewportDraw;
        EnableViewportInput = other.EnableViewportInput;
        UseRenderTarget = other.UseRenderTarget;
        RenderTargetDepthStencil = other.RenderTargetDepthStencil;
    }

    protected override void OnComponentActivated()
    {
        Events.WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(RectProvider, nameof(RectProvider.ScreenRectChanged), OnScreenRectOrUIScaleChanged);

        // Must match the unsubscribe in OnComponentDeactivated. That holds because the
        // EnableViewportInput setter adjusts the subscription whenever the flag changes while
        // active.
        if (EnableViewportInput)
            Widget!.AfterFrameInput += OnInputViewport;

        // Changes made while the component was inactive did not recompute the region or the
        // bounds, so both are brought up to date on activation.
        OnScreenRectOrUIScaleChanged(null, null);
    }
    protected override void OnComponentDeactivated()
    {
        if (EnableViewportInput)
            Widget!.AfterFrameInput -= OnInputViewport;

        Events.WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(RectProvider, nameof(RectProvider.ScreenRectChanged), OnScreenRectOrUIScaleChanged);
    }

    protected internal override void OnUIScaleChanged(float newScale) => OnScreenRectOrUIScaleChanged(null, null);

    /// <summary>
    /// Both arguments are ignored and the current rect is read directly. Example: if the pixel rect
    /// is at (20,40) with size 200x100, direct mode sets Region to exactly that rect, while
    /// render-target mode sets (0,0) with size 200x100 so the viewport fills the target texture
    /// from its origin.
    /// </summary>
    private void OnScreenRectOrUIScaleChanged(object? sender, RectEventArgs? rectEventArgs)
    {
        Rect screenRect = RectProvider.ScreenRect;
        if (Viewport is not null)
        {
            if (UseRenderTarget)
            {
                Viewport.Region = new IntRect(IntVector2.Zero, (IntVector2)Root.TransformToPixels(screenRect).Size);
            }
            else
            {
                Viewport.Region = (IntRect)Root.TransformToPixels(screenRect);
            }
        }

        // Bounds stay in the provider's screen units while Region is in pixels. Bounds are updated
        // even when there is no viewport.
        _viewportRenderNode.Bounds = screenRect;
    }

    private void OnRenderViewport(GraphicsManager gfx, Color vertexColorScale)
    {
        if (UseRenderTarget)
        {
            // The target is sized to Region, which in this mode starts at zero. Region! relies on
            // OnScreenRectOrUIScaleChanged having run after the viewport was assigned.
            var target = RenderTargetCache.Alloc(Viewport!.Region!.Value.Size, RenderTargetDepthStencil, 1, TextureSampleMode.Point, TextureUVMode.Clamp);
            var oldTarget = App.Graphics.RenderTarget;
            App.Graphics.RenderTarget = target;

            // Stencil, channel mask and clipper are neutralised so the surrounding widget state
            // does not affect drawing into the offscreen target. They are restored, together with
            // the previous target, before the blit.
            var stencilWrite = App.Graphics.StencilBufferMode;
            App.Graphics.StencilBufferMode = StencilBufferMode.Disabled;
            var oldChannelWrite = App.Graphics.ChannelWriteMask;
            App.Graphics.ChannelWriteMask = ChannelMask.All;
            var clipper = App.Graphics.Clipper;
            App.Graphics.Clipper = null;

            Viewport.Draw();

            App.Graphics.Clipper = clipper;
            App.Graphics.ChannelWriteMask = oldChannelWrite;
            App.Graphics.StencilBufferMode = stencilWrite;
            App.Graphics.RenderTarget = oldTarget;

            // The offscreen image is drawn as a textured quad over the current screen rect.
            // Texture is then cleared so later draws do not sample the target.
            App.Graphics.SetToMaterial(target);
            App.Graphics.Draw(new Quad(RectProvider.ScreenRect));
            App.Graphics.Texture = null;

            // The target is allocated and released within each draw, only after the blit has used
            // it.
            RenderTargetCache.Release(target);
        }
        else
        {
            Viewport!.Draw();
        }
    }
    private void OnInputViewport(object? sender, EventArgs e)
    {
        // The input hook stays subscribed whatever the viewport is, so a null viewport is skipped
        // here.
        Viewport?.Input();
    }
}
