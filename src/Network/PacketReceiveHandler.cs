using System.Net;

namespace Ixmeno.Network;

/// <summary>
/// Handles a packet received by a socket. The data is valid only during the call; retain it to keep it.
/// </summary>
public delegate void PacketReceiveHandler(MessageData data, EndPoint sender);
