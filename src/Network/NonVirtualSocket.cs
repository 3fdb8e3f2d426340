using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixmeno.Network;

/// <summary>
/// A real UDP socket over an IPv4 and/or an IPv6 <see cref="UdpClient"/>.
/// </summary>
/// <remarks>
/// Each client is read by its own receive loop, from the moment the socket is created until it is closed;
/// <see cref="PacketReceivedAsync"/> is raised on those loops' threads.
/// </remarks>
public class NonVirtualSocket : IVirtualSocket
{
    /// <summary>
    /// A payload size that fits in one IP packet on common links, IPv6 included.
    /// </summary>
    private const int MAX_PACKET_SIZE = 1200;

    private readonly UdpClient? _ipv4Client;
    private readonly UdpClient? _ipv6Client;
    private readonly bool _ownsClients;
    private readonly CancellationTokenSource _cancel = new();
    private volatile bool _closed;

    public event PacketReceiveHandler? PacketReceivedAsync;

    /// <summary>
    /// Creates a socket over bound clients; either may be null.
    /// </summary>
    /// <param name="ownsClients">If true, <see cref="Close"/> closes the clients.</param>
    public NonVirtualSocket(UdpClient? ipv4Client, UdpClient? ipv6Client, bool ownsClients)
    {
        _ipv4Client = ipv4Client;
        _ipv6Client = ipv6Client;
        _ownsClients = ownsClients;

        if (ipv4Client?.Client.LocalEndPoint is IPEndPoint ep)
        {
            // UdpClient enables broadcasting by itself only for 255.255.255.255.
            ipv4Client.EnableBroadcast = true;
            BroadcastEndPoint = new IPEndPoint(NetworkMessenger.BroadcastAddress, ep.Port);
        }

        if (ipv4Client is not null)
        {
            _ = ReceiveLoop(ipv4Client);
        }
        if (ipv6Client is not null)
        {
            _ = ReceiveLoop(ipv6Client);
        }
    }

    public int MaxPacketSize => MAX_PACKET_SIZE;

    /// <summary>
    /// Gets <see cref="NetworkMessenger.BroadcastAddress"/> at the port of the IPv4 client, or null without one.
    /// </summary>
    public EndPoint? BroadcastEndPoint { get; }

    public bool SendPacket(MessageData data, EndPoint destination)
    {
        if (_closed || destination is not IPEndPoint ep)
        {
            return false;
        }

        UdpClient? client = ep.AddressFamily == AddressFamily.InterNetworkV6 ? _ipv6Client : _ipv4Client;
        if (client is null)
        {
            return false;
        }

        try
        {
            client.Send(data.GetStream(false).GetBuffer(), data.Length, ep);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Close()
    {
        if (_closed)
        {
            return;
        }
        _closed = true;
        _cancel.Cancel();

        if (_ownsClients)
        {
            _ipv4Client?.Close();
            _ipv6Client?.Close();
        }
    }

    private async Task ReceiveLoop(UdpClient client)
    {
        while (!_closed)
        {
            UdpReceiveResult result;
            try
            {
                result = await client.ReceiveAsync(_cancel.Token).ConfigureAwait(false);
            }
            catch (SocketException)
            {
                //e.g. an ICMP "port unreachable" reported for an earlier send; keep listening
                continue;
            }
            catch (Exception) when (_closed)
            {
                break;
            }

            MessageData data = MessageData.Alloc(result.Buffer.Length);
            result.Buffer.CopyTo(data.GetStream(false).GetBuffer(), 0);
            try
            {
                PacketReceivedAsync?.Invoke(data, result.RemoteEndPoint);
            }
            finally
            {
                data.Release();
            }
        }
    }
}
