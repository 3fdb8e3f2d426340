using Ixmeno.Geometry;

namespace Ixmeno.Graphics;

/// <summary>
/// A material drawn on a quad: the part of its texture to show, its size and its vertex colour.
/// </summary>
public interface ISprite : IMaterial
{
    /// <summary>The colour of the quad's vertices.</summary>
    Color VertexColor { get; }
    /// <summary>The natural size of the sprite.</summary>
    Vector2 Size { get; }
    /// <summary>The part of the texture shown, in 0..1 UV coordinates.</summary>
    Rect UVRect { get; }
}
