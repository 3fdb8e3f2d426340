namespace Ixmeno.Graphics;

/// <summary>
/// Something that draws itself through a <see cref="GraphicsManager"/>.
/// </summary>
public interface IRenderable
{
    void Draw(GraphicsManager gfx);
}
