using System;
using System.Net;

namespace Ixmeno.Network;

/// <summary>
/// Names the endpoint an event is about.
/// </summary>
public class EndPointEventArgs : EventArgs
{
    public EndPoint EndPoint { get; }

    public EndPointEventArgs(EndPoint endPoint)
    {
        EndPoint = endPoint;
    }
}
