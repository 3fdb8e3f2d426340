using System.Net;

namespace Ixmeno.Network;

/// <summary>
/// A connection to a messenger on another endpoint, opened by a <see cref="NetworkMessenger"/>.
/// </summary>
public abstract class RemoteConnection : Connection
{
    protected RemoteConnection(MessengerID targetID, NetworkMessenger localMessenger) : base(targetID, localMessenger)
    {
    }

    public new NetworkMessenger LocalMessenger => (NetworkMessenger)base.LocalMessenger;

    public abstract EndPoint TargetEndPoint { get; }

    /// <summary>
    /// Gets the bytes sent during the last full second.
    /// </summary>
    public abstract long CurrentBytesSentPerSecond { get; }

    /// <summary>
    /// Gets the bytes received during the last full second.
    /// </summary>
    public abstract long CurrentBytesReceivedPerSecond { get; }

    /// <summary>
    /// Gets the bytes sent per second since the connection opened.
    /// </summary>
    public abstract long AverageBytesSentPerSecond { get; }

    /// <summary>
    /// Gets the bytes received per second since the connection opened.
    /// </summary>
    public abstract long AverageBytesReceivedPerSecond { get; }

    public abstract long TotalBytesSent { get; }

    public abstract long TotalBytesReceived { get; }

    /// <summary>
    /// Gets the fraction of unreliable messages lost during the last full second.
    /// </summary>
    public abstract float CurrentUnreliableMessageLossRate { get; }

    /// <summary>
    /// Gets the fraction of unreliable messages lost since the connection opened.
    /// </summary>
    public abstract float AverageUnreliableMessageLossRate { get; }
}
