namespace Ixmeno.Graphics;

/// <summary>
/// Colour channels that drawing may write to.
/// </summary>
[Flags]
public enum ChannelMask
{
    None = 0,
    Red = 1,
    Green = 2,
    Blue = 4,
    Alpha = 8,
    All = Red | Green | Blue | Alpha,
}
