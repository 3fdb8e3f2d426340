namespace Ixmeno.Network;

/// <summary>
/// What a session was waiting for when it timed out.
/// </summary>
public enum NotRespondingCause
{
    /// <summary>The session did not time out.</summary>
    None,

    /// <summary>Nothing was sent or received for too long.</summary>
    NoActivity,

    /// <summary>A reliable message was not acknowledged in time.</summary>
    WaitingForAck,

    /// <summary>A received message waited too long for an earlier message.</summary>
    WaitingForEarlierMessage,

    /// <summary>A ping was not returned in time.</summary>
    WaitingForPingReturn
}
