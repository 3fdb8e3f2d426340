namespace Ixmeno.Graphics;

/// <summary>
/// What an animation does past its end.
/// </summary>
public enum AnimationWrapMode
{
    Loop,
    Clamp,
    PingPong,
}
