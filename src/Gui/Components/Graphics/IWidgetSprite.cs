using Ixmeno.Graphics.RenderTrees;

namespace Ixmeno.Gui.Components.Graphics;

/// <summary>
/// A sprite drawn by a widget component through a render tree leaf.
/// </summary>
public interface IWidgetSprite
{
    IRenderTreeLeafNode LeafNode { get; }
}
