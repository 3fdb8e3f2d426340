/*
 * NetworkMessenger extends Messenger with UDP sessions to remote peers. It owns the sockets and
 * their lifecycle, the session table keyed by SessionID, connection requests and their outcomes,
 * standalone pings, and a broadcaster for connectionless messages. It exposes remote connections
 * alongside the base class's own. Nested types hold per-session and per-stream state, pooled
 * reference-counted queued messages and pending requests, plus the RemoteConnection and
 * Broadcaster implementations, which enqueue through the messenger under _lockObj.
 */
using Ixmeno.IO;
using Ixmeno.Logging;
using Ixmeno.Performance;
using Ixmeno.Pooling;
using Ixmeno.Random;
using Ixmeno.Timing;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EventArgs = System.EventArgs;

namespace Ixmeno.Network;

public partial class NetworkMessenger : Messenger
{
    private readonly LockObject _lockObj = new();
    /// <summary>
    /// One CRC instance serves every packet; Initialize resets it before each computation.
    /// </summary>
    private readonly Crc32 _crc = new();

    /// <summary>
    /// _sessions holds every live session, endpoint-keyed connectionless ones included.
    /// _deadSessions maps recently killed session IDs to their time of death so their packets are
    /// dropped. _connections holds open remote connections by peer MessengerID.
    /// </summary>
    private readonly Dictionary<SessionID, SessionState> _sessions = new();
    private readonly Dictionary<SessionID, Time> _deadSessions = new();
    private readonly Dictionary<MessengerID, InternalRemoteConnection> _connections = new();
    private readonly List<PendingConnection> _pendingConnections = new();
    private Time _lastSentResetTime = Time.MinValue;
    private Time _lastReceivedResetTime = Time.MinValue;

    /// <summary>
    /// Filled by socket receive callbacks and drained by ProcessReceivedPackets; this is the only
    /// collection OnReceivedAsync touches.
    /// </summary>
    private readonly ConcurrentQueue<(MessageData Data, EndPoint Sender)> _receivedPackets = new();

    /// <summary>
    /// Shuffles the session order in SendPackets.
    /// </summary>
    private readonly FastRand _rand = new();

    #region Events

    public event EventHandler<EventArgs>? NetworkingInitializing;

    public event EventHandler<EventArgs>? NetworkingInitialized;

    public event EventHandler<EventArgs>? NetworkingShuttingDown;

    public event EventHandler<EventArgs>? NetworkingShutDown;

    public event EventHandler<EndPointEventArgs>? ConnectionRequestTimedOut;

    public event EventHandler<ConnectionAcceptedEventArgs>? ConnectionAccepted;

    public event EventHandler<ConnectionDeniedEventArgs>? ConnectionDenied;

    public event EventHandler<ConnectionRequestedEventArgs>? ConnectionRequested;

    public event EventHandler<ConnectionClosedEventArgs<RemoteConnection>>? RemoteConnectionClosed;

    #endregion

    #region Public Fields

    /// <summary>
    /// Tuning for the resend delay of reliable messages, applied by SendPacket after each packet it
    /// sends.
    /// </summary>
    public Time ResendDelayLatencyFraction { get; set; } = (Time)0.5f;
    public Time ResendDelayMin { get; set; } = (Time)0.05f;
    public Time ResendDelayMax { get; set; } = (Time)0.5f;
    public long MaxSendRate { get; set; } = long.MaxValue;

    #endregion

    #region State Management

    public NetworkMessengerState State { get; private set; }

    /// <summary>
    /// MemberNotNullWhen lets nullable analysis treat _socket as set whenever this is true.
    /// </summary>
    [MemberNotNullWhen(true, nameof(_socket))]
    public bool IsNetworkingInitialized => State == NetworkMessengerState.Initialized;

    #endregion

    #region Constructors

    public NetworkMessenger() : base()
    {
        RemoteConnections = new RemoteConnectionManager(this);
    }

    public NetworkMessenger(int appID, int port = 0, int broadcastPort = 0,
        Func<IVirtualSocket, IVirtualSocket>? wrapSocket = null,
        Func<IVirtualSocket, IVirtualSocket>? wrapReceiveBroadcastSocket = null,
        bool throwOnBindError = true) : this()
    {
        InitializeNetworking(appID, port, broadcastPort, wrapSocket, wrapReceiveBroadcastSocket, throwOnBindError);
    }

    public NetworkMessenger(int appID, IVirtualSocket socket, bool ownsSockets = true) : this()
    {
        InitializeNetworking(appID, socket, ownsSockets);
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Binds IPv4 and IPv6 UDP clients on the requested port, where 0 lets the system choose, and
    /// wraps them in one socket, optionally replaced by wrapSocket. The broadcast port defaults to
    /// the bound IPv4 port; a different port gets its own receive socket. State moves from
    /// NotInitialized through Initializing to Initialized, and a failure to bind the broadcast
    /// socket rolls it back to NotInitialized.
    /// </summary>
    public void InitializeNetworking(int appID, int port = 0, int broadcastPort = 0,
        Func<IVirtualSocket, IVirtualSocket>? wrapSocket = null,
        Func<IVirtualSocket, IVirtualSocket>? wrapReceiveBroadcastSocket = null,
        bool throwOnBindError = true)
    {
        if (State != NetworkMessengerState.NotInitialized)
        {
            throw new InvalidOperationException("Networking is already initialized.");
        }

        State = NetworkMessengerState.Initializing;
        NetworkingInitializing?.Invoke(this, EventArgs.Empty);

        //register application ID
        ApplicationID = appID;

        _ownsSockets = true;
        UdpClient? ipv4Client = null, ipv6Client = null;

        try
        {
            ipv4Client = BindUdpClient(AddressFamily.InterNetwork, port, throwOnBindError);
            IPV4Port = (ipv4Client?.Client.LocalEndPoint as IPEndPoint)?.Port ?? 0;

            ipv6Client = BindUdpClient(AddressFamily.InterNetworkV6, port, throwOnBindError);
            IPV6Port = (ipv6Client?.Client.LocalEndPoint as IPEndPoint)?.Port ?? 0;
        }
        catch
        {
            // Either client may already be bound, so both are closed before rethrowing.
            ipv4Client?.Close();
            ipv6Client?.Close();
            throw;
        }

        _socket = new NonVirtualSocket(ipv4Client, ipv6Client, true);
        if (wrapSocket is not null)
        {
            _socket = wrapSocket(_socket);
        }

        if (broadcastPort == 0)
        {
            broadcastPort = IPV4Port;
        }
        _broadcaster = new(this, new IPEndPoint(BroadcastAddress, broadcastPort));

        _socket.PacketReceivedAsync += OnReceivedAsync;

        //the IPv4 socket already receives broadcasts sent to its own port
        if (broadcastPort != 0 && broadcastPort != IPV4Port)
        {
            UdpClient broadcastReceiveClient = new();
            try
            {
                broadcastReceiveClient.ExclusiveAddressUse = false;
                broadcastReceiveClient.Client.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.IpTimeToLive, true);
                broadcastReceiveClient.Client.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
            }
            catch
            {
                broadcastReceiveClient.Close();
                _socket.PacketReceivedAsync -= OnReceivedAsync;
                _socket.Close();
                _socket = null;
                _broadcaster = null;
                State = NetworkMessengerState.NotInitialized;
                throw;
            }
            _broadcastReceiveSocket = new NonVirtualSocket(broadcastReceiveClient, null, true);
            if (wrapReceiveBroadcastSocket is not null)
            {
                _broadcastReceiveSocket = wrapReceiveBroadcastSocket(_broadcastReceiveSocket);
            }
            _broadcastReceiveSocket.PacketReceivedAsync += OnReceivedAsync;
        }

        State = NetworkMessengerState.Initialized;
        NetworkingInitialized?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Uses a caller-provided socket, closed at shutdown only when ownsSocket is true. A
    /// broadcaster is created only if the socket reports a BroadcastEndPoint.
    /// </summary>
    public void InitializeNetworking(int appID, IVirtualSocket socket, bool ownsSocket = true)
    {
        if (socket is null)
        {
            throw new ArgumentNullException(nameof(socket));
        }
        if (State != NetworkMessengerState.NotInitialized)
        {
            throw new InvalidOperationException("Networking is already initialized.");
        }

        State = NetworkMessengerState.Initializing;
        NetworkingInitializing?.Invoke(this, EventArgs.Empty);

        //register application ID
        ApplicationID = appID;
        _ownsSockets = ownsSocket;
        _socket = socket;
        if (socket.BroadcastEndPoint is not null)
        {
            _broadcaster = new(this, socket.BroadcastEndPoint);
        }

        _socket.PacketReceivedAsync += OnReceivedAsync;
        if (_broadcastReceiveSocket is not null)
        {
            _broadcastReceiveSocket.PacketReceivedAsync += OnReceivedAsync;
        }

        State = NetworkMessengerState.Initialized;
        NetworkingInitialized?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Cancels pending requests and closes connections first so their ConnectionClose messages are
    /// queued, sends them with SendMessages, then enters ShuttingDown. Unless immediate is set or
    /// no sessions remain, it waits on _shutdownCompletionSource while incoming packets are still
    /// accepted. Only after that does it release the sockets and the broadcaster.
    /// </summary>
    public async Task ShutdownNetworking(bool immediate = false)
    {
        if (!IsNetworkingInitialized)
        {
            throw new InvalidOperationException("Networking is not initialized.");
        }

        CancelAllConnectionRequests();
        RemoteConnections.CloseAllConnections();
        SendMessages();

        State = NetworkMessengerState.ShuttingDown;
        NetworkingShuttingDown?.Invoke(this, EventArgs.Empty);

        if (!immediate && _sessions.Count > 0)
        {
            _shutdownCompletionSource = new();
            await _shutdownCompletionSource.Task;
            _shutdownCompletionSource = null;
        }

        IPV4Port = 0;
        IPV6Port = 0;
        ApplicationID = 0;

        if (_ownsSockets)
        {
            _socket.Close();
            _broadcastReceiveSocket?.Close();
        }
        _socket = null;
        _broadcastReceiveSocket = null;
        _broadcaster?.InvokeClosed();
        _broadcaster = null;

        State = NetworkMessengerState.NotInitialized;
        NetworkingShutDown?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    #region Ping

    /// <summary>
    /// Each ping uses a new random session, so its return is routed to that session alone. The task
    /// completes with the round-trip time, or with null if the session times out first. The send
    /// timestamp is the key that matches the return.
    /// </summary>
    public Task<Time?> Ping(EndPoint target)
    {
        if (State != NetworkMessengerState.Initialized)
        {
            throw new InvalidOperationException("Networking is not initialized.");
        }

        if (target is null)
        {
            throw new ArgumentNullException(nameof(target));
        }

        SessionID sid = SessionID.NewRandom();

        SessionState ss = GetAndUpdateSessionState(sid, target);

        Time time = EnqueuePing(ss);

        TaskCompletionSource<Time?> tcs = new();
        ss.AwaitingStandalonePingReturns.Add(time, tcs);

        return tcs.Task;
    }

    public Task<Time?> Ping(IPAddress target, int? port = null)
    {
        return Ping(new IPEndPoint(target, port ?? GetPort(target.AddressFamily)));
    }

    public Task<Time?> Ping(string target, int? defaultPort = null)
    {
        return Ping(ParseIPEndPoint(target, defaultPort));
    }

    #endregion

    #region Remote Connections

    /// <summary>
    /// Registers a PendingConnection under a new random session ID and enqueues a ConnectionRequest
    /// whose payload is our UniqueID followed by the optional message. The task completes when the
    /// peer accepts or denies, or when the request times out or is canceled.
    /// </summary>
    public Task<ConnectionResult> ConnectTo(EndPoint target, MessageData? message = null)
    {
        if (State != NetworkMessengerState.Initialized)
        {
            throw new InvalidOperationException("Networking is not initialized.");
        }

        if (target is null)
        {
            throw new ArgumentNullException(nameof(target));
        }

        if (IsConnectedTo(target))
        {
            throw new InvalidOperationException($"Already connected to '{target}'.");
        }

        if (IsConnectingTo(target))
        {
            throw new InvalidOperationException($"Already connecting to '{target}'.");
        }

        SessionID sid = SessionID.NewRandom();

        PendingConnection pc = new(target, sid);
        _pendingConnections.Add(pc);

        // EnqueueMessage retains data, so the using block can drop this reference right after.
        using (MessageData data = MessageData.Alloc(0))
        {
            BinaryWriter writer = data.GetWriter();
            writer.Write(UniqueID);
            message?.WriteTo(writer, false);

            var ss = GetAndUpdateSessionState(sid, target);
            EnqueueMessage(MessageType.ConnectionRequest, data, ss, CONNECTION_STREAM_INDEX, QUEUE_PRIORITY_CONNECTION);
            return pc.CompletionSource.Task;
        }
    }

    public Task<ConnectionResult> ConnectTo(IPAddress target, int? port = null, MessageData? message = null)
    {
        return ConnectTo(new IPEndPoint(target, port ?? GetPort(target.AddressFamily)), message);
    }

    public Task<ConnectionResult> ConnectTo(string target, MessageData? message = null, int? defaultPort = null)
    {
        return ConnectTo(ParseIPEndPoint(target, defaultPort), message);
    }

    /// <summary>
    /// Tries, in order: IPV6_WITH_PORT_RE, with groups 1 and 2 as address and port; a bare IP
    /// address with defaultPort or the bound port for its family; HOST_WITH_PORT_RE, with a DNS
    /// lookup for a non-literal host; and finally the whole string as a host name. DNS lookups take
    /// the first address returned. A port that doesn't parse throws InvalidOperationException, and
    /// GetPort throws for families other than IPv4 and IPv6.
    /// </summary>
    public IPEndPoint ParseIPEndPoint(string target, int? defaultPort = null)
    {
        if (target is null)
        {
            throw new ArgumentNullException(nameof(target));
        }

        target = target.Trim();

        IPAddress ip;
        int port;

        Match m = IPV6_WITH_PORT_RE.Match(target);
        if (m.Success)
        {
            ip = IPAddress.Parse(m.Groups[1].Value);
            if (!int.TryParse(m.Groups[2].Value, out port))
                throw new InvalidOperationException("Unable to parse port number.");
            return new IPEndPoint(ip, port);
        }

        if (IPAddress.TryParse(target, out ip))
            return new IPEndPoint(ip, defaultPort ?? GetPort(ip.AddressFamily));

        m = HOST_WITH_PORT_RE.Match(target);
        if (m.Success)
        {
            string hostname = m.Groups[1].Value;
            if (!IPAddress.TryParse(hostname, out ip))
                ip = Dns.GetHostEntry(hostname).AddressList[0];
            if (!int.TryParse(m.Groups[2].Value, out port))
                throw new InvalidOperationException("Unable to parse port number.");
            return new IPEndPoint(ip, port);
        }

        if (!IPAddress.TryParse(target, out ip))
        {
            ip = Dns.GetHostEntry(target).AddressList[0];
        }
        return new IPEndPoint(ip, defaultPort ?? GetPort(ip.AddressFamily));
    }

    public bool IsConnectingTo(EndPoint target)
    {
        if (target is null)
        {
            throw new ArgumentNullException(nameof(target));
        }
        return _pendingConnections.Any(pc => object.Equals(pc.EndPoint, target));
    }

    public bool IsConnectingTo(IPAddress target, int? port = null)
    {
        if (target is null)
        {
            throw new ArgumentNullException(nameof(target));
        }
        return IsConnectingTo(new IPEndPoint(target, port ?? GetPort(target.AddressFamily)));
    }

    public bool IsConnectingTo(string target, int? defaultPort = null)
    {
        return IsConnectingTo(ParseIPEndPoint(target, defaultPort));
    }

    /// <summary>
    /// Sends a ConnectionClose immediately through SendPacket instead of queueing it, because the
    /// session is removed right after and its queue would never go out. It is sent only if the
    /// session's connection stream exists. The session ID is then marked dead so a late reply is
    /// dropped, and the task completes as canceled.
    /// </summary>
    public void CancelConnectionRequest(EndPoint target)
    {
        if (target is null)
        {
            throw new ArgumentNullException(nameof(target));
        }
        if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown)
        {
            throw new InvalidOperationException("Networking is not initialized.");
        }

        if (Collections.Algorithms.TryFind(_pendingConnections,
            pc2 => pc2.EndPoint.Equals(target), out PendingConnection? pc))
        {
            if (_sessions.TryGetValue(pc.SessionID, out var ss) &&
                ss.Streams.TryGetValue(CONNECTION_STREAM_INDEX, out var sss))
            {
                MsgID id = sss.NextOutgoingMessageID++;
                using var data = MessageData.Alloc(0);
                using var qm = QueuedMessage.Alloc(id, CONNECTION_STREAM_INDEX, MessageType.ConnectionClose, data,
                    ClockTime, sss.LastSentReliableID, Time.Zero, QUEUE_PRIORITY_CONNECTION);

                SendPacket(pc.SessionID, ss, new LinkedListNode<QueuedMessage>(qm));
            }
            _pendingConnections.Remove(pc);
            _sessions.Remove(pc.SessionID);
            _deadSessions.Add(pc.SessionID, ClockTime);
            pc.CompletionSource.SetResult(ConnectionResult.CreateCanceled());
        }
    }

    public void CancelConnectionRequest(IPAddress target, int? port = null)
    {
        if (target is null)
        {
            throw new ArgumentNullException(nameof(target));
        }
        CancelConnectionRequest(new IPEndPoint(target, port ?? GetPort(target.AddressFamily)));
    }

    public void CancelConnectionRequest(string target, int? defaultPort = null)
    {
        CancelConnectionRequest(ParseIPEndPoint(target, defaultPort));
    }

    public void CancelAllConnectionRequests()
    {
        if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown)
        {
            throw new InvalidOperationException("Networking is not initialized.");
        }

        // Copies the endpoints first because each cancellation removes an entry from
        // _pendingConnections.
        List<EndPoint> endPoints = new(PendingConnections);
        foreach (EndPoint endPoint in endPoints)
        {
            CancelConnectionRequest(endPoint);
        }
    }

    /// <summary>
    /// Local connections handled by the base Messenger take precedence. Otherwise the remote
    /// connection is closed, and an ID that is not open throws.
    /// </summary>
    public override void CloseConnection(MessengerID messengerID, MessageData? message = null)
    {
        if (base.IsConnectedTo(messengerID))
        {
            base.CloseConnection(messengerID, message);
            return;
        }

        if (!_connections.TryGetValue(messengerID, out var ic))
        {
            throw new InvalidOperationException($"Connection {messengerID} is not open.");
        }
        ic.Close(message);
    }

    public void CloseConnection(EndPoint endPoint, MessageData? message = null)
    {
        if (endPoint is null)
        {
            throw new ArgumentNullException(nameof(endPoint));
        }
        // The indexer throws KeyNotFoundException when no open connection has this endpoint.
        this[endPoint].Close(message);
    }

    public override bool IsConnectedTo(MessengerID messengerID)
    {
        return base.IsConnectedTo(messengerID) || _connections.ContainsKey(messengerID);
    }

    public bool IsConnectedTo(EndPoint endPoint)
    {
        if (endPoint is null)
        {
            throw new ArgumentNullException(nameof(endPoint));
        }

        return _connections.Values.Any(c => object.Equals(c.TargetEndPoint, endPoint));
    }

    public IEnumerable<EndPoint> PendingConnections => _pendingConnections.Select(pc => pc.EndPoint);

    public RemoteConnectionManager RemoteConnections { get; }

    public override int ConnectionCount => base.ConnectionCount + _connections.Count;

    /// <summary>
    /// Base connections are checked first; an ID in neither set throws from the _connections
    /// lookup.
    /// </summary>
    public override Connection this[MessengerID messengerID] =>
        base.IsConnectedTo(messengerID) ? base[messengerID] : _connections[messengerID];

    public RemoteConnection this[EndPoint endPoint]
    {
        get
        {
            RemoteConnection? rc = _connections.Values.FirstOrDefault(c => object.Equals(c.TargetEndPoint, endPoint));
            if (rc is null)
            {
                throw new KeyNotFoundException($"Connection {endPoint} is not open.");
            }
            return rc;
        }
    }

    public override IEnumerator<Connection> GetEnumerator()
    {
        foreach (var c in EnumerateBaseConnections())
        {
            yield return c;
        }
        foreach (var c in _connections.Values)
        {
            yield return c;
        }
    }

    #endregion

    #region Broadcasting

    public Broadcaster? Broadcaster => _broadcaster;

    #endregion

    #region Connections

    /// <summary>
    /// Maps an address family to the port bound for it; only IPv4 and IPv6 are supported.
    /// </summary>
    private int GetPort(AddressFamily family) =>
        family switch {
            AddressFamily.InterNetwork => IPV4Port,
            AddressFamily.InterNetworkV6 => IPV6Port,
            _ => throw new InvalidOperationException($"Cannot get the current port for address family {family}.")
        };

    #endregion

    #region Info

    /// <summary>
    /// The IPv4 address LAN broadcasts are sent to; a run on one machine points it at loopback's broadcast address.
    /// </summary>
    public static IPAddress BroadcastAddress { get; set; } = IPAddress.Broadcast;

    public int IPV4Port { get; private set; }

    public int IPV6Port { get; private set; }

    public int ApplicationID { get; private set; }

    #endregion

    #region Performance Stats

    /// <summary>
    /// Sends a packet with no messages to the endpoint-keyed session for target, bypassing the
    /// queue, and still counts as activity for that session.
    /// </summary>
    public void SendEmptyMessage(EndPoint target)
    {
        if (State != NetworkMessengerState.Initialized)
        {
            throw new InvalidOperationException("Networking is not initialized.");
        }
        lock (_lockObj)
        {
            var sid = new SessionID(target);
            var ss = GetAndUpdateSessionState(sid, target);
            SendPacket(sid, ss, null);
        }
    }

    public long CurrentBytesSentPerSecond { get; private set; }

    public long CurrentBytesReceivedPerSecond { get; private set; }

    public long AverageBytesSentPerSecond => (long)(TotalBytesSent / (float)ClockTime);

    public long AverageBytesReceivedPerSecond => (long)(TotalBytesReceived / (float)ClockTime);

    public long TotalBytesSent { get; private set; }

    public long TotalBytesReceived { get; private set; }

    public float CurrentUnreliableMessageLossRate { get; private set; }

    /// <summary>
    /// Dropped divided by received plus dropped. With nothing counted the division gives NaN, which
    /// is reported as 0. Example: 90 received and 10 dropped gives 0.1.
    /// </summary>
    public float AverageUnreliableMessageLossRate
    {
        get
        {
            float result = _totalUnreliableMessagesDropped /
                (float)(_totalUnreliableMessagesReceived + _totalUnreliableMessagesDropped);
            return !float.IsNaN(result) ? result : 0;
        }
    }
    #endregion

    #region Debug

    public override string GetDebugText()
    {
        using var _ = TempStringBuilder.Alloc(out StringBuilder builder);

        builder.Append(base.GetDebugText());

        builder.Append($"\tSend Rate: {CurrentBytesSentPerSecond} bps\n");
        builder.Append($"\tReceive Rate: {CurrentBytesReceivedPerSecond} bps\n");
        builder.Append($"\tReceive Loss Rate: {(int)(CurrentUnreliableMessageLossRate * 100)}%\n");

        // Each session line shows its endpoint and, for sessions with a real ID, that ID in hex,
        // followed by the session's own debug text.
        foreach (var (sid, ss) in _sessions)
        {
            if (sid.ID != 0)
            {
                builder.AppendLine($"\t{ss.EndPoint} ({sid.ID:X16})");
            }
            else
            {
                builder.AppendLine($"\t{ss.EndPoint}");
            }
            builder.Append(ss.GetDebugText(ClockTime));
        }

        return builder.ToString();
    }

    #endregion

    #region Session State

    /// <summary>
    /// All state for one session with a remote endpoint. Streams are created on first use by
    /// GetStreamState. OutgoingQueue holds every stream's outgoing messages in one priority-ordered
    /// list. AwaitingStandalonePingReturns maps a standalone ping's send time to its waiting task.
    /// </summary>
    private class SessionState
    {
        /// <summary>
        /// Refreshed from each received packet by GetAndUpdateSessionState.
        /// </summary>
        public EndPoint EndPoint;

        public InternalRemoteConnection? Connection;

        public Time LastSentOrReceivedTime;

        public long BytesSentThisSecond;
        public long BytesSentLastSecond;
        public long TotalBytesSent;

        public long BytesReceivedThisSecond;
        public long BytesReceivedLastSecond;

        public long UnreliableMessagesReceivedThisSecond;
        public long UnreliableMessagesDroppedThisSecond;
        public float CurrentUnreliableMessageLossRate;

        public long TotalUnreliableMessagesReceived;
        public long TotalUnreliableMessagesDropped;
        public long TotalBytesReceived;

        public readonly Dictionary<byte, SessionStreamState> Streams = new();

        public readonly LinkedList<QueuedMessage> OutgoingQueue = new();

        public readonly Dictionary<Time, TaskCompletionSource<Time?>> AwaitingStandalonePingReturns = new();

        public SessionState(EndPoint endPoint, Time now)
        {
            EndPoint = endPoint;
            LastSentOrReceivedTime = now;
        }

        public SessionStreamState GetStreamState(byte streamIndex)
        {
            if (!Streams.TryGetValue(streamIndex, out var sss))
            {
                sss = new();
                Streams.Add(streamIndex, sss);
            }
            return sss!;
        }

        public string GetDebugText(Time time)
        {
            using var _ = TempStringBuilder.Alloc(out var builder);
            if (Connection is not null)
            {
                builder.AppendLine($"\t\tConnection: {Connection.TargetID}");
            }
            builder.AppendLine($"\t\tOutgoingQueue: {OutgoingQueue.Count}");
            if (OutgoingQueue.Count > 0)
            {
                builder.AppendLine($"\t\tOldest Outgoing: {time - OutgoingQueue.First!.Value.TimeEnqueued:.0}");
            }
            else
            {
                builder.AppendLine($"\t\tOldest Outgoing: none");
            }
            // Streams are sorted by index so the debug output has a stable order.
            using var streamsData = TempList<KeyValuePair<byte, SessionStreamState>>.Alloc();
            streamsData.AddRange(Streams);
            streamsData.Sort((kvp1, kvp2) => kvp1.Key.CompareTo(kvp2.Key));
            foreach (var (index, sss) in streamsData)
            {
                if (sss.IncomingUnprocessedQueue.Count > 0)
                {
                    builder.AppendLine($"\t\tStream {index}: (In={sss.IncomingUnprocessedQueue.Count}, Oldest={time - sss.IncomingUnprocessedQueue.First().Value.TimeEnqueued:.0}, Half={sss.IncomingHalfProcessedQueue.Count}, Acks={sss.OutgoingAcks.Count})");
                }
                else
                {
                    builder.AppendLine($"\t\tStream {index}: (In={sss.IncomingUnprocessedQueue.Count}, Oldest=None, Half={sss.IncomingHalfProcessedQueue.Count}, Acks={sss.OutgoingAcks.Count})");
                }
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// Per-stream ordering state. LastReceivedOrderedID starts at default, which equals the default
    /// PrevReliableID of a stream's first message, so that message passes at once. Both incoming
    /// queues are sorted by ID, so First() is always the lowest. OutgoingAcks is a sorted set, so
    /// ranges can be built from its minimum.
    /// </summary>
    private class SessionStreamState
    {
        public MsgID LastSentReliableID;

        public MsgID LastReceivedID;
        public MsgID LastReceivedOrderedID;
        /// <summary>
        /// The first outgoing ID is one above default, so no real message carries the default ID.
        /// </summary>
        public MsgID NextOutgoingMessageID = default(MsgID) + 1;

        public readonly SortedDictionary<MsgID, QueuedMessage> IncomingUnprocessedQueue = new();

        public readonly SortedDictionary<MsgID, QueuedMessage> IncomingHalfProcessedQueue = new();

        public readonly SortedSet<MsgID> OutgoingAcks = new();
    }

    #endregion

    #region Queued Messages

    /// <summary>
    /// A pooled, reference-counted queue entry. Alloc sets the count to one and retains the data.
    /// Destroy releases the data and resets every field, so a reused instance carries nothing over
    /// from its last use.
    /// </summary>
    private class QueuedMessage : ReferenceCounted
    {
        static QueuedMessage()
        {
            // Registers the pool's allocator, since the constructor is private.
            ObjectPool<QueuedMessage>.Allocator = () => new();
            ObjectPool<QueuedMessage>.NewBatchCount = 32;
        }
        private QueuedMessage() { }

        public static QueuedMessage Alloc(MsgID id, byte streamIndex, MessageType type, MessageData? data,
            Time timeEnqueued, MsgID prevReliableID, Time dontSendUntil, byte queuePriority)
        {
            var qm = ObjectPool<QueuedMessage>.Alloc();
            qm._refCount = 1;
            qm.ID = id;
            qm.StreamIndex = streamIndex;
            qm.Type = type;
            qm.Data = data;
            qm.Data?.Retain();
            qm.TimeEnqueued = timeEnqueued;
            qm.PrevReliableID = prevReliableID;
            qm.DontSendUntil = dontSendUntil;
            qm.QueuePriority = queuePriority;
            return qm;
        }

        protected override void Destroy()
        {
            ID = default;
            StreamIndex = 0;
            Type = MessageType.ConnectionRequest;
            if (Data is not null)
            {
                Data.Release();
                Data = null;
            }
            TimeEnqueued = Time.Zero;
            PrevReliableID = default;
            DontSendUntil = Time.Zero;
            QueuePriority = 0;
        }

        public MsgID ID { get; private set; }

        public byte StreamIndex { get; private set; }

        public MessageType Type { get; private set; }

        public MessageData? Data { get; private set; }

        public Time TimeEnqueued { get; set; }

        public MsgID PrevReliableID { get; private set; }

        public Time DontSendUntil { get; set; }

        public byte QueuePriority { get; set; }
    }

    #endregion

    #region Pending Connections

    /// <summary>
    /// An outgoing connection request. It holds the target endpoint, the session ID the request was
    /// sent on (replies are matched by this ID), and the task returned by ConnectTo.
    /// </summary>
    class PendingConnection
    {
        public readonly EndPoint EndPoint;
        public readonly SessionID SessionID;

        public readonly TaskCompletionSource<ConnectionResult> CompletionSource;

        public PendingConnection(EndPoint endPoint, SessionID sessionID)
        {
            EndPoint = endPoint;
            SessionID = sessionID;
            CompletionSource = new();
        }
    }

    #endregion

    #region Connection Request/Reply Handling

    /// <summary>
    /// Handles an incoming ConnectionRequest. During shutdown every request is denied, and
    /// duplicates from an already connected MessengerID or endpoint get no reply. Otherwise
    /// ConnectionRequested is raised with accept and reject callbacks, and a request still
    /// undecided when the handlers return is denied. Calling either callback a second time throws,
    /// including after that automatic denial.
    /// </summary>
    void ProcessConnectionRequestMessage(QueuedMessage qm, byte streamIndex, SessionState ss)
    {
        bool acceptedOrDenied = false;

        if (State == NetworkMessengerState.ShuttingDown)
        {
            reject(null);
            return;
        }

        var reader = qm.Data!.GetReader();
        MessengerID messengerID = reader.ReadMessengerID();

        if (_connections.ContainsKey(messengerID) || IsConnectedTo(ss.EndPoint))
        {
            return;
        }

        var rc = new InternalRemoteConnection(ss, messengerID, this);

        TransmitMode transmitMode = GetTransmitMode(qm.Type);
        Message msg;
        // The user message is the rest of the payload after the requester's MessengerID.
        using (MessageData data = MessageData.Alloc(qm.Data!, (int)reader.BaseStream.Position,
            (int)(reader.BaseStream.Length - reader.BaseStream.Position)))
        {
            msg = Message.Alloc(data, messengerID, ss.EndPoint, null, transmitMode, streamIndex);
        }
        ConnectionRequested?.Invoke(this, new ConnectionRequestedEventArgs(rc, msg, accept, reject));
        msg.Release();

        if (!acceptedOrDenied)
        {
            reject(null);
        }

        // Accepting replies with our UniqueID and the optional message, then registers the
        // connection on the session and raises the opened events.
        void accept(MessageData? returnMessage)
        {
            if (acceptedOrDenied)
            {
                throw new InvalidOperationException("The connection request has already been explicitly accepted or denied.");
            }
            acceptedOrDenied = true;

            using (var data = MessageData.Alloc(0))
            {
                BinaryWriter writer = data.GetWriter();
                writer.Write(UniqueID);
                returnMessage?.WriteTo(writer, false);

                EnqueueMessage(MessageType.ConnectionAccept, data, ss, CONNECTION_STREAM_INDEX, QUEUE_PRIORITY_CONNECTION);

                _connections.Add(messengerID, rc);
                ss.Connection = rc;

                RemoteConnections.InvokeConnectionOpened(rc);
                InvokeConnectionOpened(rc);
            }
        }

        // Retains a provided message, or uses an empty one, and releases it once EnqueueMessage
        // holds its own reference.
        void reject(MessageData? returnMessage)
        {
            if (acceptedOrDenied)
            {
                throw new InvalidOperationException("The connection request has already been explicitly accepted or denied.");
            }
            acceptedOrDenied = true;

            if (returnMessage is null)
            {
                returnMessage = MessageData.Alloc(0);
            }
            else
            {
                returnMessage.Retain();
            }

            EnqueueMessage(MessageType.ConnectionDeny, returnMessage, ss, CONNECTION_STREAM_INDEX, QUEUE_PRIORITY_CONNECTION);
            returnMessage.Release();
        }
    }

    /// <summary>
    /// Completes a pending ConnectTo. Replies for an already connected MessengerID, or for a
    /// session with no pending request, are ignored. The connection is registered and the events
    /// are raised before the task completes.
    /// </summary>
    void ProcessConnectionAcceptMessage(QueuedMessage qm, SessionID sid, byte streamIndex, SessionState ss)
    {
        var reader = qm.Data!.GetReader();
        MessengerID messengerID = reader.ReadMessengerID();

        if (_connections.ContainsKey(messengerID))
        {
            return;
        }

        if (!Collections.Algorithms.TryFind(_pendingConnections, (pc2) => pc2.SessionID == sid,
            out PendingConnection? pc))
        {
            return;
        }

        var rc = new InternalRemoteConnection(ss, messengerID, this);
        _connections.Add(messengerID, rc);
        ss.Connection = rc;

        _pendingConnections.Remove(pc);

        TransmitMode transmitMode = GetTransmitMode(qm.Type);
        Message msg;
        using (MessageData data = MessageData.Alloc(qm.Data!, (int)reader.BaseStream.Position,
            (int)(reader.BaseStream.Length - reader.BaseStream.Position)))
        {
            msg = Message.Alloc(data, messengerID, ss.EndPoint, null, transmitMode, streamIndex);
        }
        ConnectionAccepted?.Invoke(this, new ConnectionAcceptedEventArgs(rc, msg));

        RemoteConnections.InvokeConnectionOpened(rc);
        InvokeConnectionOpened(rc);

        pc.CompletionSource.SetResult(ConnectionResult.CreateAccepted(rc, msg));
        msg.Release();
    }

    /// <summary>
    /// A deny is ignored once the session already has a connection, and it is matched to the
    /// pending request by session ID. The whole payload is the user message.
    /// </summary>
    void ProcessConnectionDenyMessage(QueuedMessage qm, SessionID sid, byte streamIndex, SessionState ss)
    {
        if (ss.Connection is not null)
        {
            return;
        }

        if (!Collections.Algorithms.TryFind(_pendingConnections, (pc2) => pc2.SessionID == sid,
            out PendingConnection? pc))
        {
            return;
        }

        _pendingConnections.Remove(pc);

        TransmitMode transmitMode = GetTransmitMode(qm.Type);
        Message msg = Message.Alloc(qm.Data!, null, ss.EndPoint, null, transmitMode, streamIndex);
        ConnectionDenied?.Invoke(this, new ConnectionDeniedEventArgs(ss.EndPoint, msg));
        pc.CompletionSource.SetResult(ConnectionResult.CreateDenied(msg));
        msg.Release();
    }

    /// <summary>
    /// A close from the peer closes the session's connection with the DeliberateRemote cause; with
    /// no connection it does nothing.
    /// </summary>
    static void ProcessConnectionCloseMessage(QueuedMessage qm, byte streamIndex, SessionState ss)
    {
        if (ss.Connection is not null)
        {
            TransmitMode transmitMode = GetTransmitMode(qm.Type);
            Message msg = Message.Alloc(qm.Data!, ss.Connection.TargetID, ss.EndPoint, null, transmitMode, streamIndex);
            ss.Connection.OnClosed(msg, DisconnectionCause.DeliberateRemote, NotRespondingCause.None,
                ss);
            msg.Release();
        }
    }

    #endregion

    #region Session Streams Data

    /// <summary>
    /// Identifies a session. Connections and pings use a random nonzero ID, and connectionless
    /// traffic uses ID 0 plus the peer's endpoint. Equality and hashing combine both fields, so
    /// endpoint-keyed sessions from different senders stay apart.
    /// </summary>
    readonly struct SessionID : IEquatable<SessionID>
    {
        public readonly EndPoint? BroadcastEndPoint;
        public readonly ulong ID;

        public SessionID(EndPoint broadcastEndPoint)
        {
            BroadcastEndPoint = broadcastEndPoint;
            ID = 0;
        }

        public SessionID(ulong id)
        {
            BroadcastEndPoint = null;
            ID = id;
        }

        public static SessionID NewRandom()
        {
            ulong id;
            // Zero is reserved for connectionless packets, so random draws repeat until they are
            // nonzero.
            do
            {
                id = CryptoRand.Instance.UInt64();
            }
            while (id == 0);
            return new SessionID(id);
        }

        public override bool Equals(object? obj)
        {
            if (obj is SessionID sid)
            {
                return Equals(sid);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(SessionID sid)
        {
            return object.Equals(BroadcastEndPoint, sid.BroadcastEndPoint) &&
                ID == sid.ID;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = (hash * 23) + (BroadcastEndPoint?.GetHashCode() ?? 0);
            hash = (hash * 23) + ID.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            if (BroadcastEndPoint is not null)
            {
                return BroadcastEndPoint.ToString()!;
            }
            else
            {
                return ID.ToString("X16");
            }
        }

        public static bool operator ==(SessionID left, SessionID right) => left.Equals(right);
        public static bool operator !=(SessionID left, SessionID right) => !left.Equals(right);
    }

    #endregion

    #region Remote Connection

    /// <summary>
    /// A RemoteConnection over one session. Outgoing messages are enqueued on the session under the
    /// messenger's lock. Received messages wait in _receivedMessages until dequeued, and latency is
    /// a moving average of recent ping returns.
    /// </summary>
    class InternalRemoteConnection : RemoteConnection
    {
        private readonly Time _timeOpened;

        public SessionState SessionState { get; }
        public override EndPoint TargetEndPoint => SessionState.EndPoint;

        public override int QueuedMessageCount => _receivedMessages.Count;

        public Time LastPingSentTime { get; set; }

        private readonly Queue<Message> _receivedMessages = new();

        #region Pings

        private Time _latency = Time.NaN;
        private readonly Queue<Time> _returnedPings = new();
        private Time _totalElapsedPingTime;

        public override Time Latency => _latency;

        #endregion

        #region Performance Stats

        public override long CurrentBytesSentPerSecond => SessionState.BytesSentLastSecond;

        public override long CurrentBytesReceivedPerSecond => SessionState.BytesReceivedLastSecond;

        /// <summary>
        /// Averages divide the session totals by the time since this connection opened.
        /// </summary>
        public override long AverageBytesSentPerSecond =>
            (long)(TotalBytesSent / (float)(LocalMessenger.ClockTime - _timeOpened));

        public override long AverageBytesReceivedPerSecond =>
            (long)(TotalBytesReceived / (float)(LocalMessenger.ClockTime - _timeOpened));

        public override long TotalBytesSent => SessionState.TotalBytesSent;

        public override long TotalBytesReceived => SessionState.TotalBytesReceived;

        public override float CurrentUnreliableMessageLossRate => SessionState.CurrentUnreliableMessageLossRate;

        public override float AverageUnreliableMessageLossRate
        {
            get
            {
                float result = SessionState.TotalUnreliableMessagesDropped /
                    (float)(SessionState.TotalUnreliableMessagesReceived + SessionState.TotalUnreliableMessagesDropped);
                return !float.IsNaN(result) ? result : 0;
            }
        }

        #endregion

        public InternalRemoteConnection(SessionState ss, MessengerID id, NetworkMessenger localMessenger) : base(id, localMessenger)
        {
            SessionState = ss;
            _timeOpened = localMessenger.ClockTime;
            LastPingSentTime = Time.MinValue;
        }

        /// <summary>
        /// Enqueues ConnectionClose before OnClosed, so the close still goes out with the session's
        /// queue after the connection detaches.
        /// </summary>
        public override void Close(MessageData? message = null)
        {
            if (IsOpen)
            {
                LocalMessenger.EnqueueMessage(MessageType.ConnectionClose, message, SessionState, CONNECTION_STREAM_INDEX, QUEUE_PRIORITY_CONNECTION);
                OnClosed(null, DisconnectionCause.DeliberateLocal, NotRespondingCause.None, SessionState);
            }
        }

        /// <summary>
        /// Acts only while IsOpen. It removes the connection from _connections and from its session
        /// before raising the closed events.
        /// </summary>
        public void OnClosed(Message? message, DisconnectionCause cause, NotRespondingCause notRespondingCause,
            SessionState ss)
        {
            if (IsOpen)
            {
                LocalMessenger._connections.Remove(TargetID);
                ss.Connection = null;

                LocalMessenger.RemoteConnectionClosed?.Invoke(LocalMessenger, new(this, cause, notRespondingCause, message));

                LocalMessenger.InvokeConnectionClosed(this, cause, notRespondingCause, message);
                LocalMessenger.RemoteConnections.InvokeConnectionClosed(this, cause, notRespondingCause, message);
                InvokeClosed(cause, notRespondingCause, message);
            }
        }

        public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable,
            byte streamIndex = 0)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException($"Cannot send messages through an unopened connection.");
            }

            if (streamIndex > MAX_USER_STREAM_INDEX)
            {
                throw new ArgumentException($"The stream index must be between 0 and {MAX_USER_STREAM_INDEX}.");
            }

            MessageType type;
            switch (mode)
            {
            case TransmitMode.Reliable:
                type = MessageType.ReliableUserMessage;
                break;
            case TransmitMode.Unreliable:
                type = MessageType.UnreliableUserMessage;
                break;
            case TransmitMode.UnreliableUnordered:
                type = MessageType.UnreliableUnorderedUserMessage;
                break;
            default:
                throw new NotSupportedException($"TransmitMode '{mode}' is not supported.");
            }

            // Enqueueing changes shared session state, so it runs under _lockObj, like the other
            // public send paths.
            lock (LocalMessenger._lockObj)
            {
                LocalMessenger.EnqueueMessage(type, data, SessionState, streamIndex, QUEUE_PRIORITY_NORMAL);
            }
        }

        public override Message DequeueMessage()
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("Cannot receive messages through an unopened connection.");
            }

            if (_receivedMessages.Count == 0)
            {
                throw new InvalidOperationException("There are no queued messages to receive.");
            }

            var msg = _receivedMessages.Dequeue();
            InvokeMessageDequeued();
            return msg;
        }

        /// <summary>
        /// Wraps the data as a Message, which is queued only if InvokeMessageReceived reports it
        /// should be, and released at once otherwise.
        /// </summary>
        public void ReceiveMessage(MessageData data, TransmitMode mode, byte streamIndex)
        {
            Message msg = Message.Alloc(data, TargetID, TargetEndPoint, null, mode, streamIndex);
            InvokeMessageReceived(msg, out bool enqueued);
            if (enqueued)
            {
                _receivedMessages.Enqueue(msg);
                InvokeMessageEnqueued();
            }
            else
            {
                msg.Release();
            }
        }

        /// <summary>
        /// Latency is the mean of the last MAX_PING_MEMORY round trips, kept as a running sum.
        /// Example with a limit of 3: returns of 0.1, 0.2 and 0.3 average 0.2. A fourth return of
        /// 0.5 drops 0.1 and gives (0.2 + 0.3 + 0.5) / 3 ≈ 0.333.
        /// </summary>
        public void ReceivePingReturn(Time elapsed)
        {
            _returnedPings.Enqueue(elapsed);
            _totalElapsedPingTime += elapsed;
            if (_returnedPings.Count > MAX_PING_MEMORY)
            {
                _totalElapsedPingTime -= _returnedPings.Dequeue();
            }
            _latency = _totalElapsedPingTime / (Time)(float)_returnedPings.Count;
        }

        public override int GetIdealMessageLength(TransmitMode mode)
        {
            return LocalMessenger.GetMaxMessageLength(false);
        }
    }

    #endregion

    #region Broadcaster

    /// <summary>
    /// Broadcaster for connectionless messages. It sends unreliable unordered user messages on
    /// stream 0 of an endpoint-keyed session, using the broadcast size limit. Received messages are
    /// queued only while EnableReceiving is on.
    /// </summary>
    private class InternalBroadcaster : Broadcaster
    {
        public override int QueuedMessageCount => _receivedMessages.Count;

        public override System.Net.EndPoint BroadcastEndPoint { get; }

        readonly Queue<Message> _receivedMessages = new();

        bool p_enableReceiving;
        /// <summary>
        /// The enabled and disabled events fire only when the value actually changes.
        /// </summary>
        public override bool EnableReceiving
        {
            get => p_enableReceiving;
            set
            {
                if (value != p_enableReceiving)
                {
                    p_enableReceiving = value;
                    if (p_enableReceiving)
                    {
                        InvokeReceivingEnabled();
                    }
                    else
                    {
                        InvokeReceivingDisabled();
                    }
                }
            }
        }

        public InternalBroadcaster(NetworkMessenger localMessenger, EndPoint broadcastEndPoint) : base(localMessenger)
        {
            BroadcastEndPoint = broadcastEndPoint;
        }

        public override void BroadcastMessage(MessageData data)
        {
            SendDirectMessage(BroadcastEndPoint, data);
        }

        public override void SendDirectMessage(EndPoint target, MessageData data)
        {
            if (target is null)
            {
                throw new ArgumentNullException("target");
            }
            if (data is null)
            {
                throw new ArgumentNullException("data");
            }
            if (!GetIsOpen())
            {
                throw new InvalidOperationException("Cannot broadcast messages after the NetworkMessenger is shut down.");
            }

            lock (LocalMessenger._lockObj)
            {
                var sid = new SessionID(target);
                var ss = LocalMessenger.GetAndUpdateSessionState(sid, target);
                LocalMessenger.EnqueueMessage(MessageType.UnreliableUnorderedUserMessage, data, ss, 0, QUEUE_PRIORITY_NORMAL,
                    isBroadcast: true);
            }
        }

        public override Message DequeueMessage()
        {
            if (!GetIsOpen())
            {
                throw new InvalidOperationException("Cannot receive messages through an unopened connection.");
            }

            if (_receivedMessages.Count == 0)
            {
                throw new InvalidOperationException("There are no queued messages to receive.");
            }

            Message msg = _receivedMessages.Dequeue();
            InvokeMessageDequeued();
            return msg;
        }

        public void ReceiveMessage(MessageData data, EndPoint sender)
        {
            if (EnableReceiving)
            {
                Message msg = Message.Alloc(data, null, sender, null, TransmitMode.UnreliableUnordered, 0);
                InvokeMessageReceived(msg, out bool enqueued);
                if (enqueued)
                {
                    _receivedMessages.Enqueue(msg);
                    InvokeMessageEnqueued();
                }
                else
                {
                    msg.Release();
                }
            }
        }

        public override int GetIdealMessageLength()
        {
            return LocalMessenger.GetMaxMessageLength(true);
        }

        /// <summary>
        /// Open only while the messenger is fully initialized, so sending stops as soon as shutdown
        /// begins.
        /// </summary>
        protected override bool GetIsOpen()
        {
            return LocalMessenger.State == NetworkMessengerState.Initialized;
        }

        /// <summary>
        /// Makes the base InvokeClosed callable so ShutdownNetworking can raise it.
        /// </summary>
        public new void InvokeClosed()
        {
            base.InvokeClosed();
        }
    }

    #endregion

    #region Remote Connection Manager

    /// <summary>
    /// Public view of the messenger's remote connections only; lookups and closes go through the
    /// messenger's _connections.
    /// </summary>
    public sealed class RemoteConnectionManager : IConnectionManager<RemoteConnection>
    {
        private readonly NetworkMessenger _mes;

        public event EventHandler<ConnectionEventArgs<RemoteConnection>>? ConnectionOpened;
        public event EventHandler<ConnectionClosedEventArgs<RemoteConnection>>? ConnectionClosed;

        public int ConnectionCount => _mes._connections.Count;

        public RemoteConnection this[MessengerID messengerID] => _mes._connections[messengerID];

        public RemoteConnection this[EndPoint endPoint] => _mes[endPoint];

        internal RemoteConnectionManager(NetworkMessenger mes)
        {
            _mes = mes;
        }

        public void CloseConnection(MessengerID messengerID, MessageData? message = null)
        {
            if (!IsConnectedTo(messengerID))
            {
                throw new InvalidOperationException("The specified RemoteConnection is not connected to the NetworkMessenger.");
            }

            _mes.CloseConnection(messengerID, message);
        }

        public void CloseConnection(EndPoint endPoint, MessageData? message = null)
        {
            if (!IsConnectedTo(endPoint))
            {
                throw new InvalidOperationException("The specified RemoteConnection is not connected to the NetworkMessenger.");
            }

            _mes.CloseConnection(endPoint, message);
        }

        public void CloseAllConnections(MessageData? message = null)
        {
            // Iterates a copy because each Close removes the connection from _connections.
            foreach (RemoteConnection c in new List<RemoteConnection>(this))
            {
                c.Close(message);
            }
        }

        public bool IsConnectedTo(MessengerID messengerID)
        {
            return _mes._connections.ContainsKey(messengerID);
        }

        public bool IsConnectedTo(EndPoint endPoint)
        {
            return _mes.IsConnectedTo(endPoint);
        }

        public IEnumerator<RemoteConnection> GetEnumerator()
        {
            return _mes._connections.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void InvokeConnectionOpened(RemoteConnection connection)
        {
            ConnectionOpened?.Invoke(this, new ConnectionEventArgs<RemoteConnection>(connection));
        }

        internal void InvokeConnectionClosed(RemoteConnection connection, DisconnectionCause cause,
            NotRespondingCause notRespondingCause, Message? message)
        {
            ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs<RemoteConnection>(connection, cause,
                notRespondingCause, message));
        }
    }

    #endregion
}
