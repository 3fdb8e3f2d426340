using System.Net;

namespace Ixmeno.Network;

/// <summary>
/// A datagram socket, real or emulated.
/// </summary>
public interface IVirtualSocket
{
    /// <summary>
    /// Occurs, on a background thread, when a packet is received.
    /// </summary>
    event PacketReceiveHandler PacketReceivedAsync;

    /// <summary>
    /// Gets the largest packet that is sent without being fragmented.
    /// </summary>
    int MaxPacketSize { get; }

    /// <summary>
    /// Gets the endpoint that broadcast packets are sent to, or null if the socket cannot broadcast.
    /// </summary>
    EndPoint? BroadcastEndPoint { get; }

    /// <summary>
    /// Sends a packet; returns false if it could not be sent.
    /// </summary>
    bool SendPacket(MessageData data, EndPoint destination);

    void Close();
}
