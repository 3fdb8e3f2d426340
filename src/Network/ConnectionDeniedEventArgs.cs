using System;
using System.Net;

namespace Ixmeno.Network;

/// <summary>
/// Raised when the remote side denies a connection request, with the message it sent back.
/// </summary>
public class ConnectionDeniedEventArgs : EventArgs
{
    public EndPoint EndPoint { get; }

    public Message Message { get; }

    public ConnectionDeniedEventArgs(EndPoint endPoint, Message message)
    {
        EndPoint = endPoint;
        Message = message;
    }
}
