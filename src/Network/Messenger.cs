using Ixmeno.Timing;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixmeno.Network;

/// <summary>
/// The base of messengers: an ID, an own clock, the receive/send pump and the connection events.
/// </summary>
/// <remarks>
/// The base holds no connections itself; derived messengers add theirs to the connection members.
/// Call <see cref="ReceiveMessages"/> and <see cref="SendMessages"/> every frame.
/// </remarks>
public abstract class Messenger : IConnectionManager<Connection>
{
    private readonly RealTimeClock _clock = new();
    private ChannelMulticaster<Connection>? _channel;

    public event EventHandler<ConnectionEventArgs<Connection>>? ConnectionOpened;

    public event EventHandler<ConnectionClosedEventArgs<Connection>>? ConnectionClosed;

    protected Messenger()
    {
        UniqueID = MessengerID.NewRandom();
    }

    /// <summary>
    /// Gets the random ID of this messenger.
    /// </summary>
    public MessengerID UniqueID { get; }

    /// <summary>
    /// Gets the time since the messenger was created, as of the last <see cref="ReceiveMessages"/> or
    /// <see cref="SendMessages"/>.
    /// </summary>
    public Time ClockTime => _clock.Time;

    /// <summary>
    /// Processes what has arrived since the last call.
    /// </summary>
    public void ReceiveMessages()
    {
        _clock.AdvanceRealTime();
        SubclassReceiveMessages();
    }

    /// <summary>
    /// Sends what has been queued since the last call.
    /// </summary>
    public void SendMessages()
    {
        _clock.AdvanceRealTime();
        SubclassSendMessages();
    }

    protected abstract void SubclassReceiveMessages();

    protected abstract void SubclassSendMessages();

    /// <summary>
    /// Gets one channel over all open connections; it follows them as they open and close.
    /// </summary>
    public ChannelMulticaster<Connection> Channel => _channel ??= new(this);

    public virtual int ConnectionCount => 0;

    public virtual Connection this[MessengerID messengerID] =>
        throw new KeyNotFoundException($"Connection {messengerID} is not open.");

    public virtual bool IsConnectedTo(MessengerID messengerID) => false;

    public virtual void CloseConnection(MessengerID messengerID, MessageData? message = null)
    {
        throw new InvalidOperationException($"Connection {messengerID} is not open.");
    }

    /// <summary>
    /// Closes every open connection, sending <paramref name="message"/> with each close.
    /// </summary>
    public void CloseAllConnections(MessageData? message = null)
    {
        foreach (Connection c in new List<Connection>(this))
        {
            c.Close(message);
        }
    }

    public virtual IEnumerator<Connection> GetEnumerator()
    {
        yield break;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public virtual string GetDebugText()
    {
        return $"Messenger {UniqueID}\n\tTime: {(double)ClockTime:0.00}\n\tConnections: {ConnectionCount}\n";
    }

    protected void InvokeConnectionOpened(Connection connection)
    {
        ConnectionOpened?.Invoke(this, new ConnectionEventArgs<Connection>(connection));
    }

    protected void InvokeConnectionClosed(Connection connection, DisconnectionCause cause,
        NotRespondingCause notRespondingCause, Message? message)
    {
        ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs<Connection>(connection, cause,
            notRespondingCause, message));
    }
}
