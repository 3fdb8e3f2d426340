/*
 * Lazily turns each embedded GUI image into a sprite. Each property loads its bytes through Load
 * on its first read and keeps the result in its field. Load wraps the bytes in a memory stream and
 * hands it to the application's texture loader, so that first read needs App.Graphics ready.
 */
using Ixmeno.Graphics;
using ValmeLia.Properties;

namespace Ixmeno.Gui;

/// <summary>
/// The built-in GUI images from the embedded resources, each loaded as a texture on first use.
/// </summary>
public static class DefaultResources
{
    private static ISprite p_checkFull;
    private static ISprite p_checkEmpty;
    private static ISprite p_radioFull;
    private static ISprite p_radioEmpty;
    private static ISprite p_arrowDown;
    private static ISprite p_arrowRight;
    private static ISprite p_arrowUp;
    private static ISprite p_arrowLeft;

    public static ISprite CheckFull => p_checkFull ??= Load(Resources.CheckFull);
    public static ISprite CheckEmpty => p_checkEmpty ??= Load(Resources.CheckEmpty);
    public static ISprite RadioFull => p_radioFull ??= Load(Resources.RadioFull);
    public static ISprite RadioEmpty => p_radioEmpty ??= Load(Resources.RadioEmpty);
    public static ISprite ArrowDown => p_arrowDown ??= Load(Resources.ArrowDown);
    public static ISprite ArrowRight => p_arrowRight ??= Load(Resources.ArrowRight);
    public static ISprite ArrowUp => p_arrowUp ??= Load(Resources.ArrowUp);
    public static ISprite ArrowLeft => p_arrowLeft ??= Load(Resources.ArrowLeft);

    private static ISprite Load(byte[] image)
    {
        // The stream is disposed as Load returns, so the texture loader must finish reading it
        // during the call.
        using var stream = new MemoryStream(image);
        return App.Graphics.Textures.Load(stream);
    }
}
