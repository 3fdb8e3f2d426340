namespace Ixmeno.Graphics;

/// <summary>
/// How a sprite is fitted into a rectangle of another shape.
/// </summary>
public enum SpriteScaleMode
{
    /// <summary>Fills the rectangle, changing the aspect ratio.</summary>
    Stretch,
    /// <summary>Fits inside the rectangle, keeping the aspect ratio.</summary>
    FitMaintainAspect,
    /// <summary>Covers the rectangle, keeping the aspect ratio.</summary>
    FillMaintainAspect,
}
