using Ixmeno.Geometry;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Gui.Components.Status;

namespace Ixmeno.Gui.Components.Hierarchy;

/// <summary>
/// What a parent sees of a child widget.
/// </summary>
public interface IChildWidget
{
    /// <summary>
    /// The rect relative to the parent's rect.
    /// </summary>
    Rect LocalRect { get; }
    event EventHandler<RectEventArgs> LocalRectChanged;
    IWidgetStatus Status { get; }
    bool HasIdentityTransform { get; }
    event EventHandler<EventArgs> HasIdentityTransformChanged;

    IRenderTreeNode GetRenderNode();
    void SetParent(IWidgetParent parent);
    void UnsetParent();
    void SetRootRecursive(IGuiRoot root);
    /// <summary>
    /// Routes this frame's mouse to the child. otherReacted is true when something in front already
    /// took the mouse; the result tells whether the child took it.
    /// </summary>
    bool OnMouseInParent(bool otherReacted);
    void OnMouseLeftParent();
    void OnUIScaleChanged(float newScale);
    /// <summary>
    /// True while something in the child asks to keep drawing it although it is switched off. Unless
    /// ignoreSelfActive is set, a child that is itself switched on never asks.
    /// </summary>
    bool ShouldForceWidgetRenderingWhenInactive(bool ignoreSelfActive);
}
