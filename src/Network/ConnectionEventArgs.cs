using System;

namespace Ixmeno.Network;

/// <summary>
/// Names the connection an event is about.
/// </summary>
public class ConnectionEventArgs<TConnection> : EventArgs where TConnection : Connection
{
    public TConnection Connection { get; }

    public ConnectionEventArgs(TConnection connection)
    {
        Connection = connection;
    }
}
