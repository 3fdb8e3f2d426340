using Ixmeno.Timing;

namespace Ixmeno.Graphics;

/// <summary>
/// A sprite that changes with time.
/// </summary>
public interface IAnimatedSprite
{
    /// <summary>
    /// Gets the sprite shown at the given playback time.
    /// </summary>
    ISprite GetSprite(Time time);
}
