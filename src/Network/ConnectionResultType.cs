namespace Ixmeno.Network;

/// <summary>
/// How a connection request ended.
/// </summary>
public enum ConnectionResultType
{
    Accepted,
    Denied,
    TimedOut,
    Canceled
}
