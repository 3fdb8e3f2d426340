using Ixmeno.Geometry;

namespace Ixmeno.Gui.Components.Masking;

/// <summary>
/// Cuts away what the components it masks draw outside its rect.
/// </summary>
public interface IMask
{
    /// <summary>
    /// The UI rect outside which masked content is not drawn, or null while the mask is off.
    /// </summary>
    Rect? MaskRect { get; }
    event EventHandler<EventArgs> MaskChanged;
}
