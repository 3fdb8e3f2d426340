namespace Ixmeno.Graphics.Text;

/// <summary>
/// Creates <see cref="Font"/>s for a GraphicsManager.
/// </summary>
public abstract class FontFactory
{
    /// <summary>
    /// Loads a font from font files; later files supply the glyphs the earlier ones lack.
    /// </summary>
    public Font Load(params string[] files)
    {
        ArgumentNullException.ThrowIfNull(files);
        return LoadImpl(files);
    }

    /// <summary>
    /// Creates the renderer's built-in font.
    /// </summary>
    public Font CreateGeneric()
    {
        return CreateGenericImpl();
    }

    protected abstract Font LoadImpl(params string[] files);

    protected abstract Font CreateGenericImpl();
}
