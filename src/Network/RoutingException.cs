using System;

namespace Ixmeno.Network;

/// <summary>
/// Thrown when a message is addressed to a split channel that is not open.
/// </summary>
public class RoutingException<TID> : Exception
{
    public RoutingException(TID id) : base($"No channel is open for '{id}'.")
    {
    }
}
