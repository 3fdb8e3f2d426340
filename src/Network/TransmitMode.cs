namespace Ixmeno.Network;

/// <summary>
/// How a message is delivered.
/// </summary>
public enum TransmitMode
{
    /// <summary>Resent until acknowledged, and delivered in order.</summary>
    Reliable,

    /// <summary>Sent once; may be lost, but is never delivered before an earlier reliable message.</summary>
    Unreliable,

    /// <summary>Sent once; may be lost, and is delivered as soon as it arrives.</summary>
    UnreliableUnordered
}
