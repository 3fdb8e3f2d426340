using Ixmeno.Geometry;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics;

/// <summary>
/// A material drawn on a quad: the part of its texture to show, its size and its vertex colour.
/// Read and written as a <see cref="Sprite"/> (the frames of an AnimatedSprite).
/// </summary>
[DeserializeAs(typeof(Sprite))]
public interface ISprite : IMaterial
{
    /// <summary>The colour of the quad's vertices.</summary>
    Color VertexColor { get; }
    /// <summary>The natural size of the sprite.</summary>
    Vector2 Size { get; }
    /// <summary>The part of the texture shown, in 0..1 UV coordinates.</summary>
    Rect UVRect { get; }
}
