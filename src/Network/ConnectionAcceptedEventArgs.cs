using System;

namespace Ixmeno.Network;

/// <summary>
/// Raised when the remote side accepts a connection request, with the message it sent back.
/// </summary>
public class ConnectionAcceptedEventArgs : EventArgs
{
    public RemoteConnection Connection { get; }

    public Message Message { get; }

    public ConnectionAcceptedEventArgs(RemoteConnection connection, Message message)
    {
        Connection = connection;
        Message = message;
    }
}
